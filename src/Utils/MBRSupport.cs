using System;
using Updater.Device;

namespace Updater.Utils
{
    /// <summary>
    /// Support for the Master Boot Record on the MMC.
    /// </summary>
    public class MBRSupport
    {
        /// <summary>
        /// Size of an MBR Sector
        /// </summary>
        public const int MBR_SECTOR_SIZE = 512;

        /// <summary>
        /// Defines the number of partitions inside a partition table.
        /// </summary>
        public const int NUM_PARTS = 4;

        /// <summary>
        /// Defines the size of a single partition entry of a partition table.
        /// </summary>
        public const int PARTENTRY_SIZE = 16; 

        /// <summary>
        /// Two last bytes of an MBR sector.
        /// </summary>
        public const int SIZE_END_SIG = 2; 

        /// <summary>
        /// Defines the sign of a start of a partition entry
        /// </summary>
        public const uint PART_ENTRY_SIG       = 0xaa55a5cd;   

        /// <summary>
        /// Marks a physical or logical address invalid
        /// </summary>
        public const uint INVALID_ADDR         = 0xffffffff;   

        /// <summary>
        /// Marks an invalid partition index.
        /// </summary>
        public const uint INVALID_PART         = 0xffffffff;   

        /// <summary>
        /// Defines the offset in bytes to the partition table.
        /// </summary>
        public const uint PARTTABLE_OFFSET      = 0x1BE;

        /// <summary>
        /// Defines the partition is active and therefore bootable.
        /// </summary>
        public const uint PART_IND_ACTIVE = 0x01;

        /// <summary>
        /// Readonly partition
        /// </summary>
        public const uint PART_IND_READ_ONLY = 0x02;

        /// <summary>
        /// Hidden partition
        /// </summary>
        public const uint PART_IND_HIDDEN = 0x04;

        /// <summary>
        /// Partition can be used as DOS3 FAT (up to 32MB)
        /// </summary>
        public const uint PART_DOS3_FAT = 0x04;

        /// <summary>
        /// Partition can be used as DOS4 FAT
        /// </summary>
        public const uint PART_DOS4_FAT = 0x06;

        /// <summary>
        /// Partition can be used as DOS32 FAT
        /// </summary>
        public const uint PART_DOS32 = 0x0B;

        /// <summary>
        /// Partition contains Bootloader
        /// </summary>
        public const uint PART_BOOTSECTION      = 0x20;

        /// <summary>
        /// Partition contains BinFS
        /// </summary>
        public const uint PART_BINFS            = 0x21;

        /// <summary>
        /// Partition contains ImgFS (NAND)
        /// </summary>
        public const uint PART_XIP              = 0x22;

        /// <summary>
        /// Device information
        /// </summary>
        private RawDeviceInfo _deviceInfo;

        private BootpartSupport _bootpart;

        /// <summary>
        /// MBR Sector
        /// </summary>
        private Byte[] _mbrSectorData;

        /// <summary>
        /// Physical Address of the MBR Sector
        /// </summary>
        private Int64 _mbrPhysicalAddress;

        /// <summary>
        /// Logical Address of the MBR Sector (Zero based, as opposed to the physical Address)
        /// </summary>
        private Int64 _mbrLogicalAddress;

        /// <summary>
        /// Convert a Logical Block Address (LBA) address a Cylinder/Head/Sector address.
        /// </summary>
        private void LBAtoCHS(UInt32 lbaAddress,ref UInt16 cylinder,ref UInt16 head,ref UInt16 sector)
        {
            UInt32 sectorsPerCyl;

            // Sectors per cylinder is the whole device size in sectors, so the cylinder is 0 for
            // any in-range address; e.g. 64 MiB with 512-byte sectors gives 131072.
            sectorsPerCyl = (UInt32)(_deviceInfo.DeviceSize / _deviceInfo.SectorSize);

            cylinder = (UInt16)(lbaAddress / sectorsPerCyl);
            lbaAddress %= sectorsPerCyl;

            // Heads are counted in blocks: with a 128 KiB block and 512-byte sectors, each head
            // spans 256 sectors.
            head = (UInt16)(lbaAddress / (_deviceInfo.BlockSize / _deviceInfo.SectorSize));
            // CHS sector numbers start at 1, hence the +1.
            sector = (UInt16)((lbaAddress % (_deviceInfo.BlockSize / _deviceInfo.SectorSize) ) + 1);
        }

        /// <summary>
        /// Constructor to create a new MBR and setup all needed things.
        /// </summary>
        public MBRSupport(RawDeviceInfo devInfo, BootpartSupport bootpart)
        {
            _deviceInfo = devInfo;
            _bootpart = bootpart;

            // The buffer takes the device sector size, while the signature and table offsets
            // assume 512 bytes; a smaller sector size would put them out of range.
            _mbrSectorData = new byte[_deviceInfo.SectorSize];

            _mbrPhysicalAddress = INVALID_ADDR;
            _mbrLogicalAddress = INVALID_ADDR;
        }

        public byte[] MbrSectorData
        {
            get { return _mbrSectorData; }
            set { _mbrSectorData = value; }
        }

        public Int64 MbrPhysicalAddress
        {
            get { return _mbrPhysicalAddress; }
            set { _mbrPhysicalAddress = value; }
        }

        public Int64 MbrLogicalAddress
        {
            get { return _mbrLogicalAddress; }
            set { _mbrLogicalAddress = value; }
        }

        /// <summary>
        /// Generates the MBR Sector.
        /// </summary>
        public void GenerateMBRSector()
        {
            //Fill the whole sector with 0xFF
            MemUtils.Instance.FillArray(_mbrSectorData, 0, _mbrSectorData.Length, 0xFF);

            // These three bytes form the boot signature that IsValidMBR checks; change both places
            // together.
            _mbrSectorData[0] = 0xE9;
            _mbrSectorData[1] = 0xFD;
            _mbrSectorData[2] = 0xFF;

            //Fill the trailing signature
            _mbrSectorData[MBR_SECTOR_SIZE - SIZE_END_SIG] = 0x55;
            // The 0x55 0xAA pair sits in the last two bytes of a 512-byte sector, the same bytes
            // IsValidMBR checks at 0x1FE and 0x1FF.
            _mbrSectorData[MBR_SECTOR_SIZE - SIZE_END_SIG + 1] = 0xAA;

            //Fill with nulls inside the partition table (4 * 16bytes partition entry, not set yet)
            MemUtils.Instance.FillArray(_mbrSectorData, (int)PARTTABLE_OFFSET, NUM_PARTS * PARTENTRY_SIZE, 0);
        }

        public Boolean IsValidMBR()
        {
            // Only the start bytes and trailing signature are checked; the partition table
            // contents are not validated.
            if ((_mbrSectorData[0] == 0xE9)
                && (_mbrSectorData[1] == 0xFD)
                && (_mbrSectorData[2] == 0xFF)
                && (_mbrSectorData[0x1fe] == 0x55)
                && (_mbrSectorData[0x1ff] == 0xAA))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Gets a specific partition from the Partition table inside the MBR, which fits to the criteria.
        /// </summary>
        public Boolean GetPartitionTableIndex(UInt32 partType, Boolean active, ref UInt32 index)
        {
            Int64 bufferPos = MBRSupport.PARTTABLE_OFFSET;

            for (UInt32 i = 0; i < MBRSupport.NUM_PARTS; i++)
            {
                //Based on the documentation we know that PartEntry has a static size of PARTENTRY_SIZE
                PartEntry partEntry = (PartEntry)MemUtils.Instance.RawDeserialize(_mbrSectorData, (int)bufferPos, typeof(PartEntry));

                // Matches when the active flag equals the requested one; an inactive request only
                // matches entries whose active bit is clear.
                if ((partEntry.Part_FileSystem == partType)
                    && (((partEntry.Part_BootInd & MBRSupport.PART_IND_ACTIVE) == 0) == !active))
                {
                    //Found a fitting one
                    index = i;
                    return true;
                }

                //The end of the partition table has been found, so abort with FALSE. Means nothing found!
                if (!partEntry.IsValid())
                {
                    // The first invalid entry ends the table, so index then points at the first
                    // free slot even though nothing matched.
                    index = i;
                    return false; 
                }

                bufferPos += PARTENTRY_SIZE;
            }

            // All four slots are filled and none matched; index is left unchanged.
            return false;
        }

        /// <summary>
        /// Gets the next free slot inside the partition table
        /// </summary>
        public Boolean GetNextPartitionTableIndex(ref UInt32 index)
        {
            Int64 bufferPos = MBRSupport.PARTTABLE_OFFSET;

            for (UInt32 i = 0; i < MBRSupport.NUM_PARTS; i++)
            {
                //Based on the documentation we know that PartEntry has a static size of PARTENTRY_SIZE
                PartEntry partEntry = (PartEntry)MemUtils.Instance.RawDeserialize(_mbrSectorData, (int)bufferPos, typeof(PartEntry));

                //The end of the partition table has been found
                if (!partEntry.IsValid())
                {
                    index = i;
                    return true;
                }

                bufferPos += PARTENTRY_SIZE;
            }

            // All four entries are in use, so there is no free slot and index is left unchanged.
            return false;
        }
        
        /// <summary>
        /// Check whether the filesystem is usable for read only purposes.
        /// </summary>
        public Boolean IsReadonlyPartition(UInt32 fileSystem)
        {
            if ( (fileSystem == PART_BOOTSECTION) ||
            	 (fileSystem == PART_BINFS) ||
                 (fileSystem == PART_XIP)) 
                return true;
            else 
                return false;
        }

        /// <summary>
        /// Overwrites slot entry with no range check; entry must be below NUM_PARTS or the copy
        /// runs into the trailing signature or past the buffer.
        /// </summary>
        public PartEntry AddPartitionTableEntry(UInt32 entry, UInt32 startSector, UInt32 totalSectors, Byte fileSystem,Boolean active)
        {
            UInt16 cylinder = 0;
            UInt16 head = 0;
            UInt16 sector = 0;

            Byte partInd = 0;

            if (active)
                partInd |= (Byte)PART_IND_ACTIVE;

            // Boot section, BinFS and XIP partitions are always flagged read-only, whatever the
            // caller asks.
            if (IsReadonlyPartition(fileSystem))
                partInd |= (Byte)PART_IND_READ_ONLY;

            PartEntry partEntry = new PartEntry();

            partEntry.Part_BootInd = partInd;

            partEntry.Part_FileSystem = fileSystem;
            partEntry.Part_StartSector = startSector;
            partEntry.Part_TotalSectors = totalSectors;

            //Generate values for the CHS addressing

            LBAtoCHS(startSector, ref cylinder, ref head, ref sector);

            partEntry.Part_FirstTrack = (Byte)(cylinder & 0xff);
            partEntry.Part_FirstHead = (Byte)(head & 0xff);
            // The CHS sector byte keeps the sector in its low 6 bits and cylinder bits 8 and 9 in
            // its top 2; e.g. cylinder 0x2FF, sector 5 gives 0x85.
            partEntry.Part_FirstSector = (Byte)((UInt16)(sector & 0x3F) | ((cylinder & 0x300) >> 2));

            // Last sector is inclusive: start 100 with 50 sectors ends at 149. Zero total sectors
            // gives start minus one.
            UInt32 endSector = partEntry.Part_StartSector + partEntry.Part_TotalSectors - 1;
            LBAtoCHS(endSector, ref cylinder, ref head, ref sector);

            partEntry.Part_LastTrack = (Byte)(cylinder & 0xff);
            partEntry.Part_LastHead = (Byte)(head & 0xff);
            partEntry.Part_LastSector = (Byte)((UInt16)(sector & 0x3F) | ((cylinder & 0x300) >> 2));

            byte[] newData = partEntry.Serialize();

            Array.Copy(newData,0,_mbrSectorData,PARTTABLE_OFFSET + (PARTENTRY_SIZE * entry),newData.Length);

            return partEntry;
        }

        /// <summary>
        /// Returns the position of the next free location inside a device.
        /// </summary>
        public UInt32 FindFreeSector()
        {
            // Starts at 1 so sector 0, which holds the MBR, is never handed out.
            UInt32 nextStartSector = 1;
            Int64 bufferPos = MBRSupport.PARTTABLE_OFFSET;

            for (UInt32 i = 0; i < MBRSupport.NUM_PARTS; i++)
            {
                //Based on the documentation we know that PartEntry has a static size of PARTENTRY_SIZE
                PartEntry partEntry = (PartEntry)MemUtils.Instance.RawDeserialize(_mbrSectorData, (int)bufferPos, typeof(PartEntry));

                //The end of the partition table has been found
                if (!partEntry.IsValid())
                    break;

                // Takes the highest end of all used entries, so gaps between partitions are never
                // reused.
                if ((partEntry.Part_StartSector + partEntry.Part_TotalSectors) > nextStartSector)
                    nextStartSector = partEntry.Part_StartSector + partEntry.Part_TotalSectors;

                bufferPos += PARTENTRY_SIZE;
            }

            return nextStartSector;
        }
    }
}
