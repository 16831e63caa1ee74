/*
 * Turns the target_storage part of the configuration XML into the device, region and entity tree
 * used by LocalStorageInfo. XmlLocalStorageInfo first parses the document into string-holding tag
 * objects, then interpretLocalStorageXmlInfo creates a DeviceInfo, RegionInfo or EntityInfo for
 * each and links them in document order. XmlSourceTagInfo and XmlConfigTagInfo keep attribute text
 * at parse time and convert it only in their interpret methods, returning -1 for absent or
 * unusable numbers and UndefinedValues members for keywords that LocalStorageInfo later replaces
 * with device sizes. Missing required values raise UpdaterException.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

namespace Updater
{
    /// <summary>
    /// Device node of the storage tree. Sizes and chip id start at -1, and
    /// LocalStorageInfo.ResolvePlatformDependencies overwrites the three sizes with the platform's
    /// raw values.
    /// </summary>
    public class DeviceInfo
    {
        private int                         _id;
        private List<RegionInfo>            _regions;
        private LocalDeviceAccessType       _type;
        private long                        _chipId;
        private long                        _blockSize;
        private long                        _sectorSize;
        private long                        _length;
        private RemoteSourceInfo            _remoteSourceInfo;

        public DeviceInfo()
        {
            _regions = new List<RegionInfo>();
            // Starts as an empty source description rather than null; LocalStorageInfo still
            // checks for null and Valid before resolving its file name, since the setter accepts
            // null.
            _remoteSourceInfo = new RemoteSourceInfo();

            _blockSize = -1;
            _sectorSize = -1;
            _length = -1;
            _chipId = -1;
            _id = 0;
            // The access type stays NAND unless set; it selects both the raw driver and the raw
            // info lookup for this device.
            _type = LocalDeviceAccessType.NAND;
        }

        public RemoteSourceInfo SourceInfo
        {
            get { return _remoteSourceInfo; }
            set { _remoteSourceInfo = value; }
        }

        public long BlockSize
        {
            get { return _blockSize; }
            set { _blockSize = value; }
        }

        public long SectorSize
        {
            get { return _sectorSize; }
            set { _sectorSize = value; }
        }

        public long Length
        {
            get { return _length; }
            set { _length = value; }
        }

        public LocalDeviceAccessType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Key for the platform's raw device info and for the per-chip caches; -1 until set.
        /// </summary>
        public long ChipId
        {
            get { return _chipId; }
            set { _chipId = value; }
        }

        /// <summary>
        /// LocalStorageInfo finds devices, regions and entities by comparing this int with a target
        /// id, the first match winning; uniqueness is not checked.
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Read-only view; add regions only through AddRegionInfo so each region gets its parent
        /// link.
        /// </summary>
        public IList<RegionInfo> Regions
        {
            get { return _regions.AsReadOnly(); }
        }

        /// <summary>
        /// The order of addition is the layout order that ResolveRegionDependencies walks from both
        /// ends. Duplicates are not rejected, and a null region is added to the list before the
        /// parent assignment throws.
        /// </summary>
        public void AddRegionInfo(RegionInfo regionInfo)
        {
            _regions.Add(regionInfo);
            regionInfo.ParentDeviceInfo = this;
        }

        /// <summary>
        /// Linear search returning the first region of that type in insertion order, or null when
        /// none has it.
        /// </summary>
        public RegionInfo getRegionInfo(RegionType regionType)
        {
            foreach (RegionInfo info in _regions)
            {
                if (info.Type == regionType)
                    return info;
            }
            return null;
        }

        /// <summary>
        /// Values print in hexadecimal; an unresolved size of -1 shows as 0xFFFFFFFFFFFFFFFF
        /// because the long is formatted in two's complement.
        /// </summary>
        public void DumpDeviceInfo(string tabPrefix)
        {
            Logger.Instance.Debug(tabPrefix+"Device Info:");
            Logger.Instance.Debug(tabPrefix+"Id = " + string.Format("0x{0:X}",this.Id));
            Logger.Instance.Debug(tabPrefix+"Length = " + string.Format("0x{0:X}",this.Length));
            Logger.Instance.Debug(tabPrefix+"BlockSize = " + string.Format("0x{0:X}",this.BlockSize));
            Logger.Instance.Debug(tabPrefix + "SectorSize = " + string.Format("0x{0:X}", this.SectorSize));
        }
    }

    /// <summary>
    /// Holds the file, format and signature attributes of a source tag as text until
    /// interpretSourceInfo converts them.
    /// </summary>
    public class XmlSourceTagInfo
    {
        public const string sourceTag = "source";
        public const string sourceFileAttrib = "file";
        public const string sourceFormatAttrib = "format";
        public const string sourceSignatureAttrib = "signature";

        private bool _valid;
        private string _fileName;
        private string _fileFormat;
        private string _fileSignature;

        public XmlSourceTagInfo()
        {
            // Nothing in this class sets Valid to true; parseSourceXmlNode leaves it alone.
            _valid = false;
        }

        public bool Valid
        {
            get { return _valid; }
            set { _valid = value; }
        }

        public string FileName
        {
            get { return _fileName;}
            set { _fileName = value; }
        }

        public string FileFormat
        {
            get { return _fileFormat;}
            set { _fileFormat = value; }
        }

        public string FileSignature
        {
            get { return _fileSignature;}
            set { _fileSignature = value; }
        }

        public void parseSourceXmlNode(XmlNode sourceNode)
        {
            // A null node changes nothing. Attributes missing from the node keep their earlier
            // values, so parsing two nodes into one object merges them.
            if (sourceNode == null)
                return;
            if (sourceNode.Attributes[sourceFileAttrib] != null)
                _fileName = sourceNode.Attributes[sourceFileAttrib].Value;

            if (sourceNode.Attributes[sourceFormatAttrib] != null)
                _fileFormat = sourceNode.Attributes[sourceFormatAttrib].Value;

            if (sourceNode.Attributes[sourceSignatureAttrib] != null)
                _fileSignature = sourceNode.Attributes[sourceSignatureAttrib].Value;
        }

        public void interpretSourceInfo(RemoteSourceInfo sourceInfo)
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;

            // With no file, format or signature at all, sourceInfo is left untouched, including
            // its Valid flag.
            if (! parser.isValidParam(FileName) &&
                !parser.isValidParam(FileFormat) &&
                !parser.isValidParam(FileSignature))
                return;

            // A format or signature without a file name is an error.
            if (!parser.isValidParam(FileName))
                throw new UpdaterException("Can't parse source file name");
            sourceInfo.FileName = FileName;

            // Words match ignoring case, so "ZIP" becomes Zip; an unknown word leaves
            // sourceInfo.FileFormat at its previous value without error.
            if (parser.isValidParam(FileFormat))
            {
                if (FileFormat.ToLower().Equals("raw"))
                    sourceInfo.FileFormat = RemoteSourceFileFormat.Raw;
                else if (FileFormat.ToLower().Equals("bin"))
                    sourceInfo.FileFormat = RemoteSourceFileFormat.Bin;
                else if (FileFormat.ToLower().Equals("data"))
                    sourceInfo.FileFormat = RemoteSourceFileFormat.Data;
                else if (FileFormat.ToLower().Equals("zip"))
                    sourceInfo.FileFormat = RemoteSourceFileFormat.Zip;
                else if (FileFormat.ToLower().Equals("cab"))
                    sourceInfo.FileFormat = RemoteSourceFileFormat.Cab;
            }

            // Signatures follow the same rule: "SignedEBoot" becomes SignedEboot, and unknown
            // words change nothing.
            if (parser.isValidParam(FileSignature))
            {
                if (FileSignature.ToLower().Equals("nk"))
                    sourceInfo.FileSignature = RemoteSourceFileSignature.NK;
                else if (FileSignature.ToLower().Equals("signednk"))
                    sourceInfo.FileSignature = RemoteSourceFileSignature.SignedNK;
                else if (FileSignature.ToLower().Equals("eboot"))
                    sourceInfo.FileSignature = RemoteSourceFileSignature.Eboot;
                else if (FileSignature.ToLower().Equals("signedeboot"))
                    sourceInfo.FileSignature = RemoteSourceFileSignature.SignedEboot;
                else if (FileSignature.ToLower().Equals("uboot"))
                    sourceInfo.FileSignature = RemoteSourceFileSignature.Uboot;
                else if (FileSignature.ToLower().Equals("xldr"))
                    sourceInfo.FileSignature = RemoteSourceFileSignature.Xldr;
            }

            // Valid is set here only after FileName has been copied.
            sourceInfo.Valid = true;
        }
    }

    /// <summary>
    /// Keeps every attribute of a config tag as text. Each interpret method converts one of them
    /// and returns -1 when it is absent or not usable, so callers cannot tell those two cases
    /// apart.
    /// </summary>
    public class XmlConfigTagInfo
    {
        public const string configTag = "config";
        public const string configTypeAttrib = "type";
        public const string configNameAttrib = "name";
        public const string configSectorSizeAttrib = "sectorsize";
        /// <summary>
        /// blocksize and sectorsize are also the keywords accepted in alignment and length values.
        /// </summary>
        public const string configBlockSizeAttrib = "blocksize";
        public const string configChipIdAttrib = "chipid";
        public const string configStartAttrib = "start";
        public const string configOffsetAttrib = "offset";
        public const string configLengthAttrib = "length";
        public const string configAlignAttrib = "alignment";
        public const string configAttributeAttrib = "attribute";
        public const string configReserveAttrib = "reserve";
        public const string configReplicateAttrib = "replication";

        private string _start;
        private string _offset;
        private string _length;
        private string _alignment;
        private string _reserve;
        private string _replication;
        private string _attribute;

        private string _type;
        private string _name;

        private string _sectorsize;
        private string _blocksize;
        private string _chipId;

        public string Start
        {
            get { return _start; }
            set { _start = value; }
        }

        public string Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public string Length
        {
            get { return _length; }
            set { _length = value; }
        }

        public string Alignment
        {
            get { return _alignment; }
            set { _alignment = value; }
        }

        public string Attribute
        {
            get { return _attribute; }
            set { _attribute = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Reserve
        {
            get { return _reserve; }
            set { _reserve = value; }
        }

        public string Replication
        {
            get { return _replication; }
            set { _replication = value; }
        }

        public string SectorSize
        {
            get { return _sectorsize; }
            set { _sectorsize = value; }
        }

        public string BlockSize
        {
            get { return _blocksize; }
            set { _blocksize = value; }
        }

        public string ChipId
        {
            get { return _chipId; }
            set { _chipId = value; }
        }
        public void parseConfigXmlNode(XmlNode configNode)
        {
            // A null node changes nothing; absent attributes keep their earlier values.
            if (configNode == null)
                return;
            if (configNode.Attributes[configTypeAttrib] != null)
                _type = configNode.Attributes[configTypeAttrib].Value;

            if (configNode.Attributes[configNameAttrib] != null)
                _name = configNode.Attributes[configNameAttrib].Value;

            if (configNode.Attributes[configStartAttrib] != null)
                _start = configNode.Attributes[configStartAttrib].Value;

            if (configNode.Attributes[configOffsetAttrib] != null)
                _offset = configNode.Attributes[configOffsetAttrib].Value;

            if (configNode.Attributes[configLengthAttrib] != null)
                _length = configNode.Attributes[configLengthAttrib].Value;

            if (configNode.Attributes[configAlignAttrib] != null)
                _alignment = configNode.Attributes[configAlignAttrib].Value;

            if (configNode.Attributes[configReserveAttrib] != null)
                _reserve = configNode.Attributes[configReserveAttrib].Value;

            if (configNode.Attributes[configReplicateAttrib] != null)
                _replication = configNode.Attributes[configReplicateAttrib].Value;

            if (configNode.Attributes[configSectorSizeAttrib] != null)
                _sectorsize = configNode.Attributes[configSectorSizeAttrib].Value;

            if (configNode.Attributes[configBlockSizeAttrib] != null)
                _blocksize = configNode.Attributes[configBlockSizeAttrib].Value;

            if (configNode.Attributes[configChipIdAttrib] != null)
                _chipId = configNode.Attributes[configChipIdAttrib].Value;

            if (configNode.Attributes[configAttributeAttrib] != null)
                _attribute = configNode.Attributes[configAttributeAttrib].Value;
        }

        /// <summary>
        /// Only "readonly" and "hardware_protection", in any case, change the result; absent or
        /// other text gives Normal.
        /// </summary>
        public LocalStorageAttributeType interpretAttributeInfo()
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            if (!parser.isValidParam(Attribute))
                return LocalStorageAttributeType.Normal;

            if (Attribute.ToLower().Equals("readonly"))
                return LocalStorageAttributeType.Readonly;

            if (Attribute.ToLower().Equals("hardware_protection"))
                return LocalStorageAttributeType.HardwareWriteProtection;

            return LocalStorageAttributeType.Normal;
        }

        /// <summary>
        /// A number is returned as parsed. The words blocksize and sectorsize return
        /// UndefinedValues members that ResolvePlatformDependencies later swaps for the device's
        /// block or sector size; other text gives -1.
        /// </summary>
        public long interpretAlignmentInfo()
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            if (!parser.isValidParam(Alignment))
                return -1;

            // The number test runs first, so text the parser accepts as a number is never treated
            // as a keyword.
            if (parser.isNumber(Alignment))
                return parser.parseNumber(Alignment);

            if (Alignment.ToLower().Equals(configBlockSizeAttrib))
                return (long)UndefinedValues.UndefinedBlockSizeValue;

            if (Alignment.ToLower().Equals(configSectorSizeAttrib))
                return (long)UndefinedValues.UndefinedSectorSizeValue;
            return -1;
        }

        /// <summary>
        /// Accepts only a percentage: "40%" is cut to "40", parsed, and returned when it lies from
        /// 0 to 100, while "150%", "40" without a sign, or non-numeric text give -1.
        /// </summary>
        public long interpretReservedInfo()
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            if (!parser.isValidParam(Reserve))
                return -1;
            if (!Reserve.EndsWith("%"))
                return -1;
            
            // EndsWith has just shown the last percent sign is the final character, so exactly one
            // sign is removed.
            string value = Reserve.Substring(0, Reserve.LastIndexOf("%"));
            if (parser.isNumber(value))
            {
                long ratio = parser.parseNumber(value);
                if ((ratio >= 0) && (ratio <= 100))
                    return ratio;
            }

            return -1;
        }

        /// <summary>
        /// Offsets accept numbers only; keywords and other text give -1.
        /// </summary>
        public long interpretOffsetInfo()
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            if (!parser.isValidParam(Offset))
                return -1;

            if (parser.isNumber(Offset))
                return parser.parseNumber(Offset);
            return -1;
        }

        /// <summary>
        /// Like Offset, numbers only.
        /// </summary>
        public long interpretStartInfo()
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            if (!parser.isValidParam(Start))
                return -1;
            
            if (parser.isNumber(Start))
                return parser.parseNumber(Start);
            return -1;
        }

        public long interpretLengthInfo()
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            if (!parser.isValidParam(Length))
                return -1;

            if (parser.isNumber(Length))
                return parser.parseNumber(Length);

            // auto maps to UndefinedFileValue, which ResolvePlatformDependencies replaces with the
            // size of an entity's source file.
            if (Length.ToLower().Equals("auto"))
                return (long)UndefinedValues.UndefinedFileValue;

            if (Length.ToLower().Equals(configBlockSizeAttrib))
                return (long)UndefinedValues.UndefinedBlockSizeValue;

            if (Length.ToLower().Equals(configSectorSizeAttrib))
                return (long)UndefinedValues.UndefinedSectorSizeValue;

            return -1;
        }

        /// <summary>
        /// Unlike start, offset and length, the text goes to parseNumber without an isNumber check,
        /// so parseNumber alone decides what non-numeric text yields. Block size, sector size and
        /// chip id below follow the same pattern.
        /// </summary>
        public long interpretReplicationInfo()
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            if (parser.isValidParam(Replication))
                return parser.parseNumber(Replication);
            return -1;
        }

        public long interpretBlockSizeInfo()
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            if (parser.isValidParam(BlockSize))
                return parser.parseNumber(BlockSize);
            return -1;
        }

        public long interpretSectorSizeInfo()
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            if (parser.isValidParam(SectorSize))
                return parser.parseNumber(SectorSize);
            return -1;
        }

        public long interpretChipIdInfo()
        {
            XmlPrimitiveParser parser = XmlPrimitiveParser.Instance;
            if (parser.isValidParam(ChipId))
                return parser.parseNumber(ChipId);
            return -1;
        }
    }

    /// <summary>
    /// Raised when the configuration lacks a required value, for example a source without a file
    /// name or an action without a type.
    /// </summary>
    public class UpdaterException : ApplicationException
    {
        public UpdaterException()
            : base()
        { }

        public UpdaterException(string message)
            : base(message)
        { }

        public UpdaterException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    /// <summary>
    /// Parse-time view of target_storage: a list of XmlDeviceInfo in document order, each holding
    /// its regions and their entities.
    /// </summary>
    public class XmlLocalStorageInfo
    {
        /// <summary>
        /// Evaluated as an XPath from the document node, so it selects target_storage directly
        /// under a root element named updater.
        /// </summary>
        public const string rootTag = "updater/target_storage";

        List<XmlDeviceInfo> _devices;

        public XmlLocalStorageInfo()
        {
            _devices = new List<XmlDeviceInfo>();
        }

        public IList<XmlDeviceInfo> Devices
        {
            get { return _devices.AsReadOnly(); }
        }

        /// <summary>
        /// No duplicate or null check; device order is kept for interpretation.
        /// </summary>
        public void AddDeviceInfo(XmlDeviceInfo DeviceXmlInfo)
        {
            _devices.Add(DeviceXmlInfo);
        }

        /// <summary>
        /// Searches every device's regions' entities in document order and returns the first whose
        /// string id equals entityId exactly, or null.
        /// </summary>
        public XmlEntityInfo getEntityInfo(string entityId)
        {
            foreach (XmlDeviceInfo device in _devices)
            {
                foreach (XmlRegionInfo region in device.Regions)
                {
                    foreach (XmlEntityInfo entity in region.Entities)
                    {
                        if (entity.Id.Equals(entityId))
                            return entity;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same first-match search, over regions only.
        /// </summary>
        public XmlRegionInfo getRegionInfo(string regionId)
        {
            foreach (XmlDeviceInfo device in _devices)
            {
                foreach (XmlRegionInfo region in device.Regions)
                {
                    if (region.Id.Equals(regionId))
                        return region;
                }
            }

            return null;
        }

        public XmlDeviceInfo getDeviceInfo(string deviceId)
        {
            foreach (XmlDeviceInfo device in _devices)
            {
                if (device.Id.Equals(deviceId))
                    return device;
            }

            return null;
        }

        public void parseLocalStorageXml(XmlDocument xmlDoc)
        {
            // The document must contain the root path: the node SelectSingleNode returns is used
            // without a null check, so a missing section ends in NullReferenceException.
            XmlNodeList deviceList = xmlDoc.SelectSingleNode(XmlLocalStorageInfo.rootTag).ChildNodes;
            foreach (XmlNode deviceNode in deviceList)
            {
                // Element names are compared exactly and case-sensitively; other children, such as
                // comments or misspelled tags, are skipped together with everything under them.
                if (deviceNode.Name.Equals("device"))
                {
                    XmlDeviceInfo deviceInfo = new XmlDeviceInfo();
                    deviceInfo.parseDeviceXmlNode(deviceNode);
                    // The device is added before its regions are parsed; because the list holds
                    // the reference, later regions still appear under it.
                    this.AddDeviceInfo(deviceInfo);

                    foreach (XmlNode regionNode in deviceNode.ChildNodes)
                    {
                        if (regionNode.Name.Equals("region"))
                        {
                            XmlRegionInfo regionInfo = new XmlRegionInfo();
                            regionInfo.parseRegionXmlNode(regionNode);
                            deviceInfo.AddRegionInfo(regionInfo);

                            foreach (XmlNode entityNode in regionNode.ChildNodes)
                            {
                                if (entityNode.Name.Equals("entity"))
                                {
                                    XmlEntityInfo entity = new XmlEntityInfo();
                                    entity.parseEntityXmlNode(entityNode);
                                    regionInfo.AddEntityInfo(entity);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one DeviceInfo, RegionInfo or EntityInfo per parsed tag in the same order and
        /// attaches each to its parent, with devices going to targetInfo. Calling it twice appends
        /// a second copy of every device.
        /// </summary>
        public void interpretLocalStorageXmlInfo(LocalStorageInfo targetInfo)
        {
            DeviceInfo devInfo;
            RegionInfo regInfo;
            EntityInfo entityInfo;

            foreach (XmlDeviceInfo device in _devices)
            {
                devInfo = new DeviceInfo();
                device.interpretDeviceInfo(devInfo);
                targetInfo.AddDeviceInfo(devInfo);

                foreach (XmlRegionInfo region in device.Regions)
                {
                    regInfo = new RegionInfo();
                    region.interpretRegionInfo(regInfo);
                    // AddRegionInfo also sets the region's parent link to this device.
                    devInfo.AddRegionInfo(regInfo);

                    foreach (XmlEntityInfo entity in region.Entities)
                    {
                        entityInfo = new EntityInfo();
                        entity.interpretEntityInfo(entityInfo);
                        regInfo.AddEntityInfo(entityInfo);
                    }
                }
            }
        }
    }
}
