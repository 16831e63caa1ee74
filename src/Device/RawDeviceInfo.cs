/*
 * Holds the geometry of a raw flash device: sector, block and device sizes in bytes, the
 * per-sector metadata size, and three counts derived once in the constructor. The setters store
 * each value on its own, so changing a size afterwards does not update the derived counts.
 */
namespace Updater.Device
{
    /// <summary>
    /// RawDeviceInfo server as a struct to keep information about sectors, blocks, devices sizes, etc.
    /// </summary>
    public class RawDeviceInfo
    {
        private long _sectorSize;
        private long _blockSize;
        private long _deviceSize;
        private long _sectorsPerBlock;
        private long _sectorsPerDevice;
        private long _blocksPerDevice;
        private long _sectorMetaDataSize;

        /// <summary>
        /// Counts use integer division and truncate, e.g. sectorSize 2048, blockSize 0x20000 and
        /// deviceSize 0x20000000 give 64 sectors per block, 262144 sectors per device and 4096
        /// blocks per device; a zero sectorSize or blockSize throws DivideByZeroException.
        /// </summary>
        public RawDeviceInfo(long sectorSize, long blockSize, long deviceSize,
            long sectorMetaDataSize)
        {
            _sectorSize = sectorSize;
            _blockSize = blockSize;
            _deviceSize = deviceSize;
            _sectorsPerBlock = _blockSize / sectorSize;
            _sectorsPerDevice = _deviceSize / sectorSize;
            _blocksPerDevice = _deviceSize / blockSize;
            _sectorMetaDataSize = sectorMetaDataSize;
        }

        public long SectorSize
        {
            get
            {
                return _sectorSize;
            }
            // Sets only this field; SectorsPerBlock and SectorsPerDevice keep the values computed
            // in the constructor.
            set
            {
                _sectorSize = value;
            }
        } //SectorSize

        public long BlockSize
        {
            get
            {
                return _blockSize;
            }
            // Sets only this field; SectorsPerBlock and BlocksPerDevice are not recomputed.
            set
            {
                _blockSize = value;
            }
        } //BlockSize

        public long DeviceSize
        {
            get
            {
                return _deviceSize;
            }
            set
            {
                _deviceSize = value;
            }
        } //DeviceSize

        public long SectorsPerBlock
        {
            get
            {
                return _sectorsPerBlock;
            }
            set
            {
                _sectorsPerBlock = value;
            }
        } //SectorsPerBlock

        public long SectorsPerDevice
        {
            get
            {
                return _sectorsPerDevice;
            }
            set
            {
                _sectorsPerDevice = value;
            }
        } //SectorsPerDevice

        public long BlocksPerDevice
        {
            get
            {
                return _blocksPerDevice;
            }
            set
            {
                _blocksPerDevice = value;
            }
        } //BlocksPerDevice

        public long SectorMetaDataSize
        {
            get
            {
                return _sectorMetaDataSize;
            }
            set
            {
                _sectorMetaDataSize = value;
            }
        } //SectorMetaDataSize
    } // RawDeviceInfo
} // Updater.Device Namespace
