namespace Updater.Device
{
    /// <summary>
    /// NAND access through block status bits: 0x02 bad, 0x04 readonly, 0x08 reserved, 0x10 XIP.
    /// </summary>
    public abstract class NandFMDAccess : RawDeviceAccess
    {
        abstract public void EraseBlock(long chipId,long block);
        abstract public void GetBlockStatus(long chipId, long block, ref long status);
        abstract public void SetBlockStatus(long chipId, long block, long status);

        // The start of this function will send a command and 
        // the sector Id. Subsequent calls will write data to the device
        abstract public void WriteSector(long chipId, long sectorId, byte[] dataBuffer, byte[] metaDataBuffer, long numOfSectors);
        abstract public void WriteSector(long chipId, long sectorId, byte[] dataBuffer, long dataBufferOffset, byte[] metaDataBuffer, long metaBufferOffset, long numOfSectors);
        // The start of this function will send a command and 
        // the sector Id. Subsequent calls will read data from the device
        abstract public void ReadSector(long chipId, long sectorId, byte[] dataBuffer, byte[] metaDataBuffer, long numOfSectors);
        abstract public void ReadSector(long chipId, long sectorId, byte[] dataBuffer, long dataBufferOffset, byte[] metaDataBuffer, long metaBufferOffset, long numOfSectors);
      
         public NandFMDAccess() : base() { }

         // Verifies if the requested block number is marked as bad
         public bool IsBlockBad(long chipId,long block)
         {
             long blockStatus = 0;
             GetBlockStatus(chipId, block, ref blockStatus);
             if ((blockStatus & (long)FMDBlockStatus.BLOCK_STATUS_BAD) > 0)
             {
                 return true;
             }
             return false;
         }

         // Returns true if block is type reserved, i.e bootloaders, mbr, block info
         public bool IsBlockReserved(long chipId, long block)
         {
             long blockStatus = 0;
             GetBlockStatus(chipId, block, ref blockStatus);
             if ((blockStatus & (long)FMDBlockStatus.BLOCK_STATUS_RESERVED) > 0)
             {
                 return true;
             }
             return false;
         }

         // Returns true if the block is unusable, i.e is bad or reserved,
         // these kind of block cannot be used for data
         public bool IsBlockUnusable(long chipId, long block)
         {
             long blockStatus = 0;
             GetBlockStatus(chipId, block, ref blockStatus);
             if ((blockStatus & (long)(FMDBlockStatus.BLOCK_STATUS_BAD | FMDBlockStatus.BLOCK_STATUS_RESERVED)) > 0)
             {
                 return true;
             }
             return false;
         }

         // Returns true if the block is marked as READONLY, usually
         // requires that the block to be erased first before writing access
         public bool IsBlockReadonly(long chipId, long block)
         {
             long blockStatus = 0;
             GetBlockStatus(chipId, block, ref blockStatus);
             if ((blockStatus & (long)FMDBlockStatus.BLOCK_STATUS_READONLY) > 0)
             {
                 return true;
             }
             return false;
         }
         // This function returns true if the block can be used for 
         // execution in place usage (Internal bootloaders), this kind
         // of blocks may not be the same device size as the rest of the
         // device
         public bool IsBlockXip(long chipId, long block)
         {
             long blockStatus = 0;
             GetBlockStatus(chipId, block, ref blockStatus);
             if ((blockStatus & (long)FMDBlockStatus.BLOCK_STATUS_XIP) > 0)
             {
                 return true;
             }
             return false;
         }

         // This function performs the write of a complete Block of data , including 
         // meta sector data. the write is performed to the next BlockNum(sectors)
         public void WriteBlock(long chipId, long blockId, byte[] dataBuffer, long dataBufferOffset, byte[] metaDataBuffer, long metaBufferOffset )
         {
             RawDeviceInfo info = GetRawDeviceInfo(chipId);
             WriteSector(chipId, blockId * info.SectorsPerBlock, dataBuffer, dataBufferOffset, metaDataBuffer, metaBufferOffset, info.SectorsPerBlock);
         }
         // Same as WriteBlock but performs the recovery of oem meta data
         public void ReadBlock(long chipId, long blockId, byte[] dataBuffer, long dataBufferOffset, byte[] metaDataBuffer, long metaBufferOffset)
         {
             RawDeviceInfo info = GetRawDeviceInfo(chipId);
             ReadSector(chipId, blockId * info.SectorsPerBlock, dataBuffer, dataBufferOffset, metaDataBuffer, metaBufferOffset , info.SectorsPerBlock);
          }
         public void WriteBlock(long chipId, long blockId, byte[] dataBuffer, byte[] metaDataBuffer)
         {
             WriteBlock(chipId, blockId, dataBuffer, 0, metaDataBuffer, 0);
         }
         // Same as WriteBlock but performs the recovery of oem meta data
         public void ReadBlock(long chipId, long blockId, byte[] dataBuffer, byte[] metaDataBuffer)
         {
             ReadBlock(chipId, blockId, dataBuffer, 0, metaDataBuffer, 0);
         }
    }
}
