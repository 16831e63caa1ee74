/*
 * Holds the layout of one device region and of the entities inside it. Start, offset, length and
 * alignment stay at the -1 marker until set, and GetActualLength only rounds when both length and
 * alignment are real. AddEntityInfo is the way to fill a region's entity list, and it also sets
 * the entity's back link, so an entity added this way knows its region. The Dump methods write
 * each value to the debug log in hex.
 */
using System.Collections.Generic;

namespace Updater
{
    /// <summary>
    /// One region of a device. Start, length and alignment start at -1, meaning not given in the
    /// XML; the layout resolves them.
    /// </summary>
    public class RegionInfo
    {
        /// <summary>
        /// Set by the XML interpreter from the hash of the id text, so it can be negative.
        /// </summary>
        private int _id;
        private RegionType _type;
        private long _start;
        private long _length;
        private long _alignment;
        private RemoteSourceInfo _remoteSourceInfo;
        /// <summary>
        /// The list itself is not handed out; callers see it through the read-only Entities view.
        /// </summary>
        private List<EntityInfo> _entities;
        private DeviceInfo _parentDeviceInfo;

        public RegionInfo()
        {
            _entities = new List<EntityInfo>();
            _remoteSourceInfo = new RemoteSourceInfo();
            _start = -1;
            _length = -1;
            _alignment = -1;
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public RegionType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public long Start
        {
            get { return _start; }
            set { _start = value; }
        }

        public long Length
        {
            get { return _length; }
            set { _length = value; }
        }

        public long Alignment
        {
            get { return _alignment; }
            set { _alignment = value; }
        }

        public RemoteSourceInfo SourceInfo
        {
            get { return _remoteSourceInfo; }
            set { _remoteSourceInfo = value; }
        }

        public DeviceInfo ParentDeviceInfo
        {
            get { return _parentDeviceInfo; }
            set { _parentDeviceInfo = value; }
        }

        /// <summary>
        /// Read-only view; add entities only through AddEntityInfo so each gets its parent link.
        /// </summary>
        public IList<EntityInfo> Entities
        {
            // AsReadOnly wraps the live list rather than copying it, so entities added later still
            // show through a view taken earlier.
            get { return _entities.AsReadOnly(); }
        }

        public void AddEntityInfo(EntityInfo entityInfo)
        {
            _entities.Add(entityInfo);
            // Duplicates are not checked: adding the same entity twice lists it twice, with the
            // same parent.
            entityInfo.ParentRegionInfo = this;
        }

        /// <summary>
        /// The length rounded up to the alignment when both are known; otherwise the length as it
        /// is, so an unknown length stays -1.
        /// </summary>
        public long GetActualLength()
        {
            // Any negative length, whether -1 or another marker, and any alignment of 0 or below
            // return the length unchanged, so the division below never sees a zero divisor.
            if (!XmlPrimitiveParser.Instance.isValidNumber(_length) || _alignment <= 0)
            {
                return _length;
            }
            // Rounds up to the next multiple: length 0x1500 with alignment 0x1000 gives (0x24FF /
            // 0x1000) * 0x1000 = 0x2000, while 0x2000 stays 0x2000 and a length of 0 stays 0.
            return (_length + _alignment - 1) / _alignment * _alignment;
        }

        public void DumpRegionInfo(string tabPrefix)
        {
            Logger.Instance.Debug(tabPrefix + "Region Info:");
            // Id is an int, so a negative hash prints as eight hex digits.
            Logger.Instance.Debug(tabPrefix + "Id = " + string.Format("0x{0:X}", this.Id));
            Logger.Instance.Debug(tabPrefix + "Type = " + this.Type);
            // A -1 marker prints as 0xFFFFFFFFFFFFFFFF, since X formats a negative long as its
            // 64-bit two's complement.
            Logger.Instance.Debug(tabPrefix + "Start = " + string.Format("0x{0:X}", this.Start));
            Logger.Instance.Debug(tabPrefix + "Length = " + string.Format("0x{0:X}", this.Length));
            Logger.Instance.Debug(tabPrefix + "Alignment = " + string.Format("0x{0:X}", this.Alignment));
        }
    }

    /// <summary>
    /// One entity (an image or a partition) inside a region. Its offset is relative to the
    /// region's start.
    /// </summary>
    public class EntityInfo
    {
        private int _id;
        private string _name;
        private EntityType _type;
        private long _offset;
        private long _length;
        private long _alignment;
        private LocalStorageAttributeType _attribute;
        private RemoteSourceInfo _remoteSourceInfo;
        private RegionInfo _parentRegionInfo;

        public EntityInfo()
        {
            _remoteSourceInfo = new RemoteSourceInfo();
            // The offset, length and alignment markers match the region's, and an entity whose
            // attribute is not given stays Normal.
            _offset = -1;
            _length = -1;
            _alignment = -1;
            _attribute = LocalStorageAttributeType.Normal;
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public EntityType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public long Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public long Length
        {
            get { return _length; }
            set { _length = value; }
        }

        public long Alignment
        {
            get { return _alignment; }
            set { _alignment = value; }
        }

        public LocalStorageAttributeType Attribute
        {
            get { return _attribute; }
            set { _attribute = value; }
        }

        public RemoteSourceInfo SourceInfo
        {
            get { return _remoteSourceInfo; }
            set { _remoteSourceInfo = value; }
        }

        public RegionInfo ParentRegionInfo
        {
            get { return _parentRegionInfo; }
            set { _parentRegionInfo = value; }
        }

        /// <summary>
        /// Same rule as RegionInfo.GetActualLength.
        /// </summary>
        public long GetActualLength()
        {
            if (!XmlPrimitiveParser.Instance.isValidNumber(_length) || _alignment <= 0)
            {
                return _length;
            }
            // With length 0x300 and alignment 0x200 this gives 0x400; an alignment of 1 leaves any
            // length as it is.
            return (_length + _alignment - 1) / _alignment * _alignment;
        }

        public void DumpEntityInfo(string tabPrefix)
        {
            Logger.Instance.Debug(tabPrefix + "Entity Info:");
            Logger.Instance.Debug(tabPrefix + "Id = " + string.Format("0x{0:X}", this.Id));
            Logger.Instance.Debug(tabPrefix + "Name = " + this.Name);
            Logger.Instance.Debug(tabPrefix + "Type = " + this.Type);
            // Offset is printed as stored, relative to the region start, not as an absolute flash
            // address.
            Logger.Instance.Debug(tabPrefix + "Offset = " + string.Format("0x{0:X}", this.Offset));
            Logger.Instance.Debug(tabPrefix + "Length = " + string.Format("0x{0:X}", this.Length));
            Logger.Instance.Debug(tabPrefix + "Alignment = " + string.Format("0x{0:X}", this.Alignment));
        }
    }
}
