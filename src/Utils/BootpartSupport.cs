using System;
using System.Text;
using System.IO;

namespace Updater.Utils
{
    /// <summary>
    /// Maps logical flash addresses to physical blocks for one chip, skipping bad or reserved
    /// blocks, and reads and writes data with per-sector metadata. It also locates or creates the
    /// MBR sector.
    /// </summary>
    public class BootpartSupport
    {
        /// <summary>
        /// Sentinel that fits in 32 bits, so it can be compared against uint sector fields.
        /// </summary>
        public const long INVALID_ADDR = 0xFFFFFFFF;

        /// <summary>
        /// Both sentinels are -1, so a caller cannot tell them apart by value alone; meaning
        /// depends on which argument receives it.
        /// </summary>
        public const long NEXT_FREE_LOC = -1;
        public const long USE_REMAINING_SPACE = -1;
        // Oem block flag
        public byte OEM_BLOCK_RESERVED = (0x01);
        public byte OEM_BLOCK_READONLY = (0x02);
        public byte SECTOR_WRITE_COMPLETED = (0x04);

        Device.NandFMDAccess _deviceAccess;
        Device.RawDeviceInfo _deviceInfo;
        MBRSupport _mbrSector;
        long _totalLogicalBlocks;
        long _chipId;


        byte[] blockBuffer;
        byte[] blockMetaBuffer;

        public BootpartSupport(long chipId, Device.NandFMDAccess fmdAccess, Device.RawDeviceInfo deviceInfo)
        {
            _deviceAccess = fmdAccess;
            _deviceInfo = deviceInfo;
            _chipId = chipId;
            // Both buffers are sized to a full block, so a partial-block write can read, patch and
            // rewrite a whole block.
            blockBuffer = new byte[_deviceInfo.BlockSize];
            blockMetaBuffer = new byte[_deviceInfo.BlockSize];
            
            _mbrSector = new MBRSupport(_deviceInfo,this);
        }

        public MBRSupport MbrSector
        {
            get { return _mbrSector;}
            set { _mbrSector = value;}
        }

        // This method creates a new partition in the MBR.

        public  PartEntry  CreatePartition(string name,long totalSectors,
            CommandParameterPartitionType type,bool active,bool readOnly)
        {

            UInt32 filesys = 0, i = 0;
            // When no MBR is found, a fresh one is generated and placed in the first valid FAL
            // block. Its logical address is the physical one minus the bad blocks before it; for
            // example, block 3 with one bad block before it and 128 KiB blocks gives a logical
            // address of 2 * 128 KiB.
            if (!FindMBR())
            {
                _mbrSector.GenerateMBRSector();
               
                _mbrSector.MbrPhysicalAddress = FindMBRCandidate();
                _mbrSector.MbrLogicalAddress = _mbrSector.MbrPhysicalAddress - (BadBlockCount(_mbrSector.MbrPhysicalAddress) * _deviceInfo.BlockSize);
            }
            // Types not listed leave filesys at 0.
            switch (type)
            {
                case CommandParameterPartitionType.BootSection:
                    filesys = MBRSupport.PART_BOOTSECTION;
                    break;
                case CommandParameterPartitionType.BinFS:
                    filesys = MBRSupport.PART_BINFS;
                    break;
                case CommandParameterPartitionType.FatDOS3:
                    filesys = MBRSupport.PART_DOS3_FAT;
                    break;
                case CommandParameterPartitionType.FatDOS4:
                    filesys = MBRSupport.PART_DOS4_FAT;
                    break;
                case CommandParameterPartitionType.FatDOS32:
                    filesys = MBRSupport.PART_DOS32;
                    break;
            }

            // i receives the free table slot. When no slot is left, the method throws instead of
            // returning.
            if (_mbrSector.GetNextPartitionTableIndex(ref i))
            {
                // We now compute the first sector for our partition
                // If this is a readonly partition the start block cannot
                // be a FAL block

                long start_sect = _mbrSector.FindFreeSector();
                // A start in the middle of a block shares that block with the previous partition.
                // When the readonly state wanted for this partition differs from the block's, the
                // start is moved to the next block boundary, so one block never mixes readonly and
                // writable data. For example, with 64 sectors per block, sector 130 becomes sector
                // 192.
                if ((start_sect % _deviceInfo.SectorsPerBlock) > 0)
                {
                    long start_block = start_sect / _deviceInfo.SectorsPerBlock;
                    if (_mbrSector.IsReadonlyPartition(filesys) !=  _deviceAccess.IsBlockReadonly(_chipId,start_block))
                    {

                        start_sect = (start_block + 1) * _deviceInfo.SectorsPerBlock;
                    }
                }
                // Dividing by SectorsPerBlock gives the block index, which must lie inside the
                // usable logical block count, so the remaining space is never empty.
                if (start_sect / _deviceInfo.SectorsPerBlock >= GetTotalLogicalBlocks(true))
                {
                    throw new UpdaterException(string.Format("Can't create partition at sector {0}, the device logical sector limit is reached", start_sect));
                }
                // Remaining space runs from start_sect to the end of the logical area. For
                // example, 1000 blocks of 64 sectors with a start at sector 192 gives 63808
                // sectors.
                if (totalSectors == BootpartSupport.USE_REMAINING_SPACE)
                {
                    totalSectors =
                        GetTotalLogicalBlocks(true) *
                        _deviceInfo.SectorsPerBlock -
                        start_sect;
                }

                // Sector values are truncated to uint, as the MBR table stores 32-bit fields.
                PartEntry newPart = _mbrSector.AddPartitionTableEntry(i, (uint)start_sect, (uint)totalSectors, (byte)filesys, active);
                // The MBR is written on every creation, so each new entry is persisted at once.
                WriteMBR();
                return newPart;
            }
            throw new UpdaterException("Can't create new partition, you have reached the allowed partition limit");
        }

        // We pass isFalData to GetTotalLogicalBlocks to avoid having different
        // calculations due to floor blocks. 
        public long GetTotalLogicalBlocks(bool isFalData)
        {
            // The result is cached on first call. Later calls return the cached value whatever
            // isFalData is, so the first caller's mode sets it. A count of 0 is treated as "not
            // computed" and triggers a recount.
            if (_totalLogicalBlocks == 0)
            {
                long result = 0;
                for (int i = 0; i < _deviceInfo.BlocksPerDevice; i++)
                {
                    if (IsBlockValid(i, isFalData))
                    {
                        result++;
                    }
                }
                // Four blocks are always subtracted, so on a tiny device the result can go
                // negative.
                _totalLogicalBlocks = result;
                // Disregard last 4 blocks of the disk, as they hold 
                // manufacturing information ( Badblock, device info, mbr sector, etc)
                _totalLogicalBlocks -= 4;
            }
            return _totalLogicalBlocks;
        }

        public void OpenPartition(ref long physStart)
        {
        }
        public void ClosePartition()
        {
        }

        public void SetPartitionOffset()
        {
        }

        public void GenerateMetaData(long physStart, ChunkData data)
        {
        }

        /// <summary>
        /// FAL data avoids both bad and reserved blocks. Other data avoids only bad blocks, so it
        /// may land in reserved blocks.
        /// </summary>
        public bool IsBlockValid(long physBlock, bool isFalBlock)
        {
            bool isValid = false;
            if (isFalBlock)
            {
                isValid = !_deviceAccess.IsBlockUnusable(_chipId, physBlock);
            }
            else
            {
                isValid = !_deviceAccess.IsBlockBad(_chipId, physBlock);
            }
            return isValid;
        }

        // Find a valid block usable as MBR 
        public long FindMBRCandidate()
        {
            long physAddress = 0;
            // The loop runs up to BlocksPerDevice inclusive. If no block is valid, the address
            // returned is just past the device end.
            while (physAddress <= _deviceInfo.BlocksPerDevice)
            {
                if (IsBlockValid(physAddress, true))
                {
                    break;
                }
                physAddress++;
            }
            return physAddress * _deviceInfo.BlockSize;
        }

        // Try to read an MBR from the physical device
        public bool FindMBR()
        {
            for (long physAddress = 0; physAddress < _deviceInfo.BlocksPerDevice; physAddress++)
            {
                if (IsBlockValid(physAddress, true))
                {
                    // Only the first sector of each valid block is read as the MBR candidate. The
                    // scan stops at the first one that validates.
                    _deviceAccess.ReadSector(_chipId, physAddress * _deviceInfo.SectorsPerBlock, _mbrSector.MbrSectorData, null, 1);
                    if (_mbrSector.IsValidMBR())
                    {
                        // This block number is not counting BAD Blocks, 
                        // but assumes an empty device. Take physical starting address

                        _mbrSector.MbrPhysicalAddress = physAddress * _deviceInfo.BlockSize;
                        _mbrSector.MbrLogicalAddress = _mbrSector.MbrPhysicalAddress - (BadBlockCount(_mbrSector.MbrPhysicalAddress) * _deviceInfo.BlockSize);
                        return true;
                    }
                }
            }
            return false;
        }

        public void WriteMBR()
        {
            if (_mbrSector.IsValidMBR())
            {
                // Attribute 4 clears the readonly flag in the sector metadata; see WriteFalData.
                WriteFalData(_mbrSector.MbrLogicalAddress, _deviceInfo.SectorSize, _mbrSector.MbrSectorData, (byte)Device.FMDBlockStatus.BLOCK_STATUS_READONLY);
            }
        }



        // Converts a logical address to a physical address.
        // The physical address takes into consideration bad and unusable blocks
        // and the conversions must be able to handle good FAL blocks that may
        // hold partitions having a floor block as start or end boundary.
        public long Log2Phys(long logicalAddress, bool isFalData)
        {
            // Block 0 of the logical space. The bound check uses the cached FAL count even for
            // non-FAL requests.
            long b0 = logicalAddress / _deviceInfo.BlockSize;
            
            if (b0 >= GetTotalLogicalBlocks(true))
            {
                return -1; // Error EOF
            }
            long p = 0;
            
            // If we don't have an MBR we have no reference point for the first useable
            // block. In that case, we take the first valid FAL or NonFal Block according to
            // using whichever is requested
            if (_mbrSector.IsValidMBR() && isFalData)
            {

                p = _mbrSector.MbrPhysicalAddress / _deviceInfo.BlockSize;
                logicalAddress = logicalAddress - _mbrSector.MbrLogicalAddress;
                b0 = logicalAddress / _deviceInfo.BlockSize;
            }
            else {
                while (!IsBlockValid(p, isFalData))
                {
                    if (p >= _deviceInfo.BlocksPerDevice)
                    {
                        break;
                    }
                    p++;
                }
            }
            // Each further logical block advances to the next valid physical block. Running off
            // the device returns -1.
            while (b0-- > 0)
            {
                p++;
                for (; !IsBlockValid(p, isFalData) && (p < _deviceInfo.BlocksPerDevice); p++)
                {
                }
                if (p >= _deviceInfo.BlocksPerDevice)
                {
                    return -1;
                }
            }
            // The in-block byte offset is kept unchanged, since logical and physical blocks share
            // the same size.
            return p * _deviceInfo.BlockSize + logicalAddress % _deviceInfo.BlockSize;
        }

        // This method returns the number of bad blocks until the block containing address.
        // This number is used to find the correct physical block relating to a logical block
        // (sectors not counting bad blocks)
        public long BadBlockCount(long address)
        {
            
            // Only the blocks wholly before the one holding the address are counted.
            long blockCount = address / _deviceInfo.BlockSize;
            long badBlockCount = 0;
            for (int i = 0; i < blockCount; i++)
            {
                if (_deviceAccess.IsBlockBad(_chipId, i))
                {
                    badBlockCount++;
                }
            }
            return badBlockCount;
        }

        // This method performs a conversion between a logical address (< max logical sectors)
        // and the physical address , skipping Bad blocks and detecting FAL blocks. 
        // It then writes a Falling sector. 

        public void WriteFalData(long start, long length, byte[] dataBuffer, byte oemAttribute)
        {
            long numSectors = length / _deviceInfo.SectorSize;
            // Sector index relative to the MBR, stored per sector in reserved1 so each written
            // sector records its logical position.
            long metaBufferOffset = (start - _mbrSector.MbrLogicalAddress)/_deviceInfo.SectorSize;
            byte[] metaBuffer = new byte[numSectors * _deviceInfo.SectorMetaDataSize];
            BinaryWriter metaWriter = new BinaryWriter(new MemoryStream(metaBuffer));
            FMDMetaData meta = new FMDMetaData();
            // Attribute bit 0x04 clears OEM_BLOCK_READONLY, and bit 0x08 clears
            // OEM_BLOCK_RESERVED. Both are clear-only, so the metadata defaults must have them set
            // for these to have any effect.
            if ((oemAttribute & (byte)Device.FMDBlockStatus.BLOCK_STATUS_READONLY) != 0)
            {
                meta.oemReserved &= (byte)~OEM_BLOCK_READONLY;
            }
            if ((oemAttribute & (byte)Device.FMDBlockStatus.BLOCK_STATUS_RESERVED) != 0)
            {
                meta.oemReserved &= (byte)~OEM_BLOCK_RESERVED;
            }
            for  (int i = 0; i < numSectors; i++)
            {
                // Always write a new sector (i.e will overwrite a good sector with a bad one) 
                // Log2Phys will skip the current sector that may be already programmed to report
                // the error
                meta.reserved2 &= (ushort)~SECTOR_WRITE_COMPLETED;
                // For example, start one sector past the MBR with i=2 gives a reserved1 of 3.
                meta.reserved1 =(uint) (metaBufferOffset + i);
                meta.ExportToBinaryStream(metaWriter);
                // Now we've to copy the meta data block into the array
                Array.Copy(meta.GetBytes(), 0, metaBuffer, _deviceInfo.SectorMetaDataSize * i, _deviceInfo.SectorMetaDataSize);

            }
            metaWriter.Close();
            // Metadata is built for whole sectors only; a length that is not a sector multiple
            // drops the trailing bytes from metadata.
            WriteData(start, length, dataBuffer, metaBuffer, true);
        }

        /// <summary>
        /// Same as WriteFalData, except every sector gets identical metadata with no logical index,
        /// and blocks are checked only for badness.
        /// </summary>
        public void WriteReservedData(long start, long length, byte[] dataBuffer, byte oemAttribute)
        {
            long numSectors = length / _deviceInfo.SectorSize;
            byte[] metaBuffer = new byte[numSectors * _deviceInfo.SectorMetaDataSize];
            
            BinaryWriter metaWriter = new BinaryWriter(new MemoryStream(metaBuffer));
            FMDMetaData meta = new FMDMetaData();
            if ((oemAttribute & (byte)Device.FMDBlockStatus.BLOCK_STATUS_READONLY) != 0)
            {
                meta.oemReserved &= (byte)~OEM_BLOCK_READONLY;
            }
            if ((oemAttribute & (byte)Device.FMDBlockStatus.BLOCK_STATUS_RESERVED) != 0)
            {
                meta.oemReserved &= (byte)~OEM_BLOCK_RESERVED;
            }
            for (int i = 0; i < numSectors; i++)
            {
                meta.ExportToBinaryStream(metaWriter);
            }
            metaWriter.Close();
            WriteData(start, length, dataBuffer, metaBuffer, false);
        }

        /// <summary>
        /// The first partial block is read, patched, erased and rewritten so its other sectors
        /// survive. Full blocks are then written directly, skipping invalid blocks. A trailing
        /// partial block is patched the same way as the first. Erasing is required before each
        /// write because NAND only programs erased cells.
        /// </summary>
        public void WriteData(long start, long length, byte[] dataBuffer, byte[] metaDataBuffer,bool isFalData)        
        {
          
            long offset = 0;
            long writeLength = 0;
            long metaOffset = 0;
            long metaWriteLength = 0;

            long physStart = Log2Phys(start,isFalData);
            if (physStart < 0)
            {
                throw new UpdaterException(string.Format("Can't write at address 0x{0:X}, the device logical limit is reached", start));
            }
            long physBlock = physStart / _deviceInfo.BlockSize;
            
            long startOffset = start % _deviceInfo.BlockSize;
            // Metadata offset in the block, in sector units. For example, a 4096-byte start with
            // 2048-byte sectors and 16-byte metadata gives 32.
            long metaStartOffset = ((startOffset/_deviceInfo.SectorSize) * _deviceInfo.SectorMetaDataSize);
            long numBlocks = length / _deviceInfo.BlockSize;

            // The first block is written without a validity check, because Log2Phys already chose
            // a valid block.
            if (startOffset > 0)
            {
           
                _deviceAccess.ReadBlock(_chipId, physBlock, blockBuffer, blockMetaBuffer);
                writeLength = _deviceInfo.BlockSize - startOffset;
                if (writeLength > length)
                {
                    writeLength = length;
                }
                metaWriteLength = writeLength / _deviceInfo.SectorSize * _deviceInfo.SectorMetaDataSize;
                Array.Copy(dataBuffer, offset, blockBuffer, startOffset, writeLength);

                Array.Copy(metaDataBuffer, metaOffset, blockMetaBuffer, metaStartOffset, metaWriteLength);
                _deviceAccess.EraseBlock(_chipId, physBlock);
                _deviceAccess.WriteBlock(_chipId, physBlock, blockBuffer, blockMetaBuffer);

                // So let's skip to next block (blind skip)
                physBlock++;
                // discount full block size
                length -= writeLength;
                offset += writeLength;
                metaOffset += metaWriteLength;
                numBlocks = length / _deviceInfo.BlockSize;
            }

            // Now write all the full blocks left 
            while (numBlocks-- > 0)
            {
                if (!IsBlockValid(physBlock, isFalData))
                {
                    physBlock++;
                    // numBlocks is restored so that a skipped bad block does not use up one of the
                    // blocks still to write.
                    numBlocks++;
                    continue;
                }
                _deviceAccess.EraseBlock(_chipId, physBlock);
                _deviceAccess.WriteBlock(_chipId, physBlock, dataBuffer, offset, metaDataBuffer, metaOffset);
                physBlock++;
                offset += _deviceInfo.BlockSize;
                metaOffset += (_deviceInfo.SectorsPerBlock * _deviceInfo.SectorMetaDataSize);
            }

            // And the bytes of the last block , we get how many is assigned and write it to
            // next good block

            writeLength = (length % _deviceInfo.BlockSize);
            metaWriteLength = (writeLength / _deviceInfo.SectorSize * _deviceInfo.SectorMetaDataSize);
            if (writeLength > 0)
            {
                while (!IsBlockValid(physBlock, isFalData))
                {
                    physBlock++;
                    if (physBlock >= _deviceInfo.BlocksPerDevice)
                    {
                        throw new UpdaterException(string.Format("Can't write the last {0} bytes, no valid block is left", writeLength));
                    }
                }

                _deviceAccess.ReadBlock(_chipId, physBlock, blockBuffer, blockMetaBuffer);
                Array.Copy(dataBuffer, offset, blockBuffer, 0, writeLength);
                Array.Copy(metaDataBuffer, metaOffset, blockMetaBuffer, 0, metaWriteLength);
                _deviceAccess.EraseBlock(_chipId, physBlock);
                _deviceAccess.WriteBlock(_chipId, physBlock, blockBuffer, blockMetaBuffer);
            }
        }

        /// <summary>
        /// Mirrors WriteData: a partial head, then full blocks that skip invalid ones, then a
        /// partial tail. Reads need no read-modify-write, so only whole sectors are copied out.
        /// </summary>
        public void ReadData(long start, long length, byte[] dataBuffer, byte[] metaDataBuffer, bool isFalData)
        {
            long offset = 0;
            long readLength = 0;
            long metaOffset = 0;
            UInt32 numSectors = 0;
            long physStart = Log2Phys(start,isFalData);
            if (physStart < 0)
            {
                throw new UpdaterException(string.Format("Can't read at address 0x{0:X}, the device logical limit is reached", start));
            }
            long physBlock = physStart / _deviceInfo.BlockSize;
            long startOffset = start % _deviceInfo.BlockSize;
            long numBlocks = length / _deviceInfo.BlockSize;

            // Compute bytes up to the next block boundary
            if (startOffset > 0)
            {
                readLength = _deviceInfo.BlockSize - startOffset;
                if (readLength > length)
                {
                    readLength = length;
                }
                // Only whole sectors are read, from the sector that holds start, so a length
                // inside a sector reads nothing for that part.
                numSectors = (UInt32)(readLength / _deviceInfo.SectorSize);
                _deviceAccess.ReadSector(_chipId, physStart / _deviceInfo.SectorSize, dataBuffer, offset, metaDataBuffer, metaOffset, numSectors);

                // Move to the next block, 
                physBlock++;
                // Substract read sector length
                length -= readLength;
                // Add read data length to offset
                offset += (numSectors * _deviceInfo.SectorSize);
                metaOffset += (numSectors * _deviceInfo.SectorMetaDataSize);
                // Recompute remaining number of blocks
                numBlocks = length / _deviceInfo.BlockSize;
            }

            // Read complete blocks here
            while (numBlocks-- > 0)
            {
                // If the block is invalid, we must skip it
                if (!IsBlockValid(physBlock, isFalData))
                {
                    physBlock++;
                    numBlocks++;
                    continue;
                }

                _deviceAccess.ReadBlock(_chipId, physBlock, dataBuffer, offset,metaDataBuffer,metaOffset);
            
                physBlock++;
                offset += _deviceInfo.BlockSize;
                metaOffset += (_deviceInfo.SectorsPerBlock * _deviceInfo.SectorMetaDataSize);
            }
            // And the bytes left, we obtain how many are assigned to last partial 
            // block read and ... read that much
            readLength = (length % _deviceInfo.BlockSize);
            if (readLength > 0)
            {
                while (!IsBlockValid(physBlock, isFalData))
                {
                    physBlock++;
                    if (physBlock >= _deviceInfo.BlocksPerDevice)
                    {
                        throw new UpdaterException(string.Format("Can't read the last {0} bytes, no valid block is left", readLength));
                    }
                }
                numSectors = (UInt32)(readLength / _deviceInfo.SectorSize);
                _deviceAccess.ReadSector(_chipId, physBlock * _deviceInfo.SectorsPerBlock, dataBuffer, offset, metaDataBuffer, metaOffset, numSectors);

            }
        }
             
    }
}
