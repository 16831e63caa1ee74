/*
 * Holds one device element of the update XML and turns it into a DeviceInfo. parseDeviceXmlNode
 * must run first: it reads the id attribute and hands the config and source child elements to
 * their own tag objects. interpretDeviceInfo then validates the id, type and chip id and copies
 * the interpreted values into the given DeviceInfo.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Updater.Device;

namespace Updater
{
    /// <summary>
    /// Local Device XML information.
    /// </summary>
    public class XmlDeviceInfo
    {
        public const string deviceTag = "device";
        public const string deviceIdAttrib = "id";

        // Device id.
        private string _id;

        // Config tag.
        private XmlConfigTagInfo _configTag;

        // Source tag.
        private XmlSourceTagInfo _sourceTag;

        // Regions.
        private List<XmlRegionInfo> _regions;

        /// <summary>
        /// c'tor.
        /// </summary>
        public XmlDeviceInfo()
        {
            // All three are created here, so ConfigTag and SourceTag are non-null until a setter
            // replaces them, and parsing writes into these objects.
            _regions = new List<XmlRegionInfo>();
            _configTag = new XmlConfigTagInfo();
            _sourceTag = new XmlSourceTagInfo();
        } //c'tor

        /// <summary>
        /// Config tag.
        /// </summary>
        public XmlConfigTagInfo ConfigTag
        {
            get
            {
                return _configTag;
            }
            set
            {
                _configTag = value;
            }
        } //ConfigTag

        /// <summary>
        /// Source tag.
        /// </summary>
        public XmlSourceTagInfo SourceTag
        {
            get
            {
                return _sourceTag;
            }
            set
            {
                _sourceTag = value;
            }
        } //SourceTag

        /// <summary>
        /// Device Id.
        /// </summary>
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        } //Id

        /// <summary>
        /// Returns a read-only view, so regions can only be added through AddRegionInfo.
        /// </summary>
        public IList<XmlRegionInfo> Regions
        {
            get
            {
                return _regions.AsReadOnly();
            }
        } //Regions

        public void AddRegionInfo(XmlRegionInfo RegionXmlInfo)
        {
            _regions.Add(RegionXmlInfo);
        } //AddRegionInfo()

        public void parseDeviceXmlNode(XmlNode device)
        {
            // The attribute indexer returns null when the element has no id attribute, so this
            // line then throws NullReferenceException.
            _id = device.Attributes[deviceIdAttrib].Value;

            // Name matching is case-sensitive; other child names are ignored, and a repeated
            // config or source element is parsed again into the same tag object.
            foreach (XmlNode deviceTag in device.ChildNodes)
            {
                if (deviceTag.Name.Equals("config"))
                {
                    _configTag.parseConfigXmlNode(deviceTag);
                }
                else if (deviceTag.Name.Equals("source"))
                {
                    _sourceTag.parseSourceXmlNode(deviceTag);
                }
            }

        } //parseDeviceXmlNode


        public void interpretDeviceInfo(DeviceInfo deviceInfo)
        {
            XmlPrimitiveParser primParser = XmlPrimitiveParser.Instance;

            PlatformCreator.Instance.GetPlatform();

            // All three checks throw UpdaterException before any field of deviceInfo is written,
            // so a failed check leaves it untouched.
            if (!primParser.isValidParam(Id))
            {
                throw new UpdaterException("Can't parse device unique id");
            }

            if (!primParser.isValidParam(ConfigTag.Type))
            {
                throw new UpdaterException("Can't parse device type (device id =" + Id + ")");
            }

            if (!primParser.isValidParam(ConfigTag.ChipId))
            {
                throw new UpdaterException("Can't parse device chipId (device id =" + Id + ")");
            }

            // The numeric id is the string's hash code, so two distinct id strings can map to the
            // same value.
            deviceInfo.Id = Id.GetHashCode();
            deviceInfo.ChipId = ConfigTag.interpretChipIdInfo();
            deviceInfo.BlockSize = ConfigTag.interpretBlockSizeInfo();
            deviceInfo.SectorSize = ConfigTag.interpretSectorSizeInfo();
            deviceInfo.Length = ConfigTag.interpretLengthInfo();
            
            // Matching ignores case, e.g. NAND or Nand both give NAND; any other type string
            // leaves deviceInfo.Type unchanged.
            if (ConfigTag.Type.ToLower().Equals("nand"))
            {
                deviceInfo.Type = LocalDeviceAccessType.NAND;
            }
            else if (ConfigTag.Type.ToLower().Equals("nor"))
            {
                deviceInfo.Type = LocalDeviceAccessType.NOR;
            }

            // Source details are written into the SourceInfo object that deviceInfo already holds.
            SourceTag.interpretSourceInfo(deviceInfo.SourceInfo);

        }
    } // XmlDeviceInfo class
} // Updater Namespace
