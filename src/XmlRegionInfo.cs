/*
 * Turns the region and entity tags of a script into RegionInfo and EntityInfo in two steps. The
 * parse methods copy the id attribute and hand the config and source children to their tag objects
 * without checking anything. The interpret methods then check the required values, convert them
 * and write them into the info objects. A missing id, or for a region a missing type, throws
 * UpdaterException at the interpret step, not while parsing.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Updater
{
    /// <summary>
    /// A region tag of a device: its id attribute, config and source children, and its entities.
    /// </summary>
    public class XmlRegionInfo
    {
        public const string regionIdAttrib = "id";

        private string _id;
        private XmlConfigTagInfo _configTag;
        private XmlSourceTagInfo _sourceTag;
        private List<XmlEntityInfo> _entities;

        public XmlRegionInfo()
        {
            // Entities come in through AddEntityInfo; parsing the region node does not fill this
            // list.
            _entities = new List<XmlEntityInfo>();
            _configTag = new XmlConfigTagInfo();
            _sourceTag = new XmlSourceTagInfo();
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public IList<XmlEntityInfo> Entities
        {
            get { return _entities.AsReadOnly(); }
        }

        public void AddEntityInfo(XmlEntityInfo entityXmlInfo)
        {
            _entities.Add(entityXmlInfo);
        }

        public void parseRegionXmlNode(XmlNode region)
        {
            // A missing id attribute leaves _id null, and interpretRegionInfo rejects that later.
            if (region.Attributes[regionIdAttrib] != null)
            {
                _id = region.Attributes[regionIdAttrib].Value;
            }
            foreach (XmlNode childNode in region.ChildNodes)
            {
                // Names are compared case-sensitively, so a Config tag is skipped, as are
                // comments, text and any other child.
                if (childNode.Name.Equals("config"))
                {
                    _configTag.parseConfigXmlNode(childNode);
                }
                else if (childNode.Name.Equals("source"))
                {
                    _sourceTag.parseSourceXmlNode(childNode);
                }
            }
        }

        /// <summary>
        /// Id and type are required. The type words are binary, os and reserved, matched ignoring
        /// case; start, length and alignment keep their markers when not numbers.
        /// </summary>
        public void interpretRegionInfo(RegionInfo regionInfo)
        {
            XmlPrimitiveParser primParser = XmlPrimitiveParser.Instance;

            if (!primParser.isValidParam(Id))
            {
                throw new UpdaterException("Can't parse region unique id");
            }

            if (!primParser.isValidParam(_configTag.Type))
            {
                throw new UpdaterException("Can't parse region type (region id =" + Id + ")");
            }

            // Equal id texts give equal numbers within one run, which is what the int Id holds.
            regionInfo.Id = Id.GetHashCode();
            regionInfo.Start = _configTag.interpretStartInfo();
            regionInfo.Length = _configTag.interpretLengthInfo();
            regionInfo.Alignment = _configTag.interpretAlignmentInfo();

            // Any other type word passes the check above and leaves Type at the value it already
            // had.
            if (_configTag.Type.ToLower().Equals("binary"))
            {
                regionInfo.Type = RegionType.BINARY;
            }
            else if (_configTag.Type.ToLower().Equals("os"))
            {
                regionInfo.Type = RegionType.OS;
            }
            else if (_configTag.Type.ToLower().Equals("reserved"))
            {
                regionInfo.Type = RegionType.RESERVED;
            }

            // Source data goes into the SourceInfo object the region already holds, so it must not
            // be null here.
            _sourceTag.interpretSourceInfo(regionInfo.SourceInfo);
        }
    }

    /// <summary>
    /// An entity tag of a region: its id attribute and its config and source children.
    /// </summary>
    public class XmlEntityInfo
    {
        public const string entityIdAttrib = "id";

        private string _id;
        private XmlConfigTagInfo _configTag;
        private XmlSourceTagInfo _sourceTag;

        public XmlEntityInfo()
        {
            _configTag = new XmlConfigTagInfo();
            _sourceTag = new XmlSourceTagInfo();
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public void parseEntityXmlNode(XmlNode entity)
        {
            // As for regions, a missing id is caught only by interpretEntityInfo.
            if (entity.Attributes[entityIdAttrib] != null)
            {
                _id = entity.Attributes[entityIdAttrib].Value;
            }
            foreach (XmlNode childNode in entity.ChildNodes)
            {
                if (childNode.Name.Equals("config"))
                {
                    _configTag.parseConfigXmlNode(childNode);
                }
                else if (childNode.Name.Equals("source"))
                {
                    _sourceTag.parseSourceXmlNode(childNode);
                }
            }
        }

        /// <summary>
        /// The id is required. The type word is an EntityType name, matched ignoring case and
        /// underscores (eboot_parameters is EbootParameters); no type keeps Raw.
        /// </summary>
        public void interpretEntityInfo(EntityInfo entityInfo)
        {
            XmlPrimitiveParser primParser = XmlPrimitiveParser.Instance;

            if (!primParser.isValidParam(Id))
            {
                throw new UpdaterException("Can't parse entity unique id");
            }

            entityInfo.Id = Id.GetHashCode();
            // Name is copied as parsed and may be null; it is not required.
            entityInfo.Name = _configTag.Name;
            entityInfo.Offset = _configTag.interpretOffsetInfo();
            entityInfo.Length = _configTag.interpretLengthInfo();
            entityInfo.Alignment = _configTag.interpretAlignmentInfo();
            entityInfo.Attribute = _configTag.interpretAttributeInfo();

            if (primParser.isValidParam(_configTag.Type))
            {
                // Enum.Parse throws ArgumentException, not UpdaterException, for a word that names
                // no EntityType, and it also accepts a plain number such as 3.
                entityInfo.Type = (EntityType)Enum.Parse(typeof(EntityType), _configTag.Type.Replace("_", ""), true);
            }

            _sourceTag.interpretSourceInfo(entityInfo.SourceInfo);
        }
    }
}
