/*
 * Carries out updater commands (create partition, erase, reserve, store, upload and reset) against
 * flash devices on this platform. It reports progress through StatusTracker and writes to Logger.
 * PrepareForCommandExecution must run first. It builds one BootpartSupport per NAND chip, keyed by
 * chip id, and every Do method except DoReset looks that object up again by the chip id of the
 * command's target device. Each Do method resolves its target from UpdaterInfo's local storage and
 * fetches the device's RawDeviceInfo and raw driver; the methods that touch the flash load the
 * driver first. GetTargetBlocks turns an entity, region or device target into the block range that
 * DoErase and DoReserve walk.
 */
using System;
namespace Updater.Device.CM_T35
{
        
        public class CMT35PlatformCommandImplementer : PlatformCommandImplementer
        {
                /// <summary>
                /// Maps a chip id, boxed as a long key, to that chip's BootpartSupport. Only NAND
                /// chips get an entry, so the Hashtable indexer returns null for any other chip id.
                /// </summary>
                private System.Collections.Hashtable bootpartLibrary;
                public CMT35PlatformCommandImplementer()
                {
                        bootpartLibrary = new System.Collections.Hashtable();
                }
                /// <summary>
                /// Registers a BootpartSupport for each NAND device listed in UpdaterInfo's local
                /// storage; the storageInfo argument goes only to the base call. Hashtable.Add
                /// throws on a chip id that is already present, so a second call over the same
                /// devices throws.
                /// </summary>
                public override void PrepareForCommandExecution(LocalStorageInfo storageInfo)
                {
                        // Runs before the loop, which reads each chip's RawDeviceInfo from
                        // base.deviceInformation.
                        base.PrepareForCommandExecution(storageInfo);
                        foreach (DeviceInfo d in Updater.UpdaterInfo.Instance.LocalStorage.Devices)
                        {
                                long chipId = d.ChipId;
                                LocalDeviceAccessType type = d.Type;
                                Updater.Device.Platform pl = PlatformCreator.Instance.GetPlatform();
                                // This lookup comes before the switch. A type with no registered
                                // raw driver therefore throws UpdaterException, even when the
                                // switch would ignore that type.
                                Updater.Device.RawDeviceDriver raw = pl.GetRawDeviceDriver(type);
                                switch (type)
                                {
                                        case LocalDeviceAccessType.NAND:
                                                {
                                                        // The casts throw if the driver's access object is
                                                        // not a NandFMDAccess, or if the stored device
                                                        // information is not a RawDeviceInfo.
                                                        bootpartLibrary.Add(chipId, new Updater.Utils.BootpartSupport(chipId, (NandFMDAccess)raw.DeviceAccess, (RawDeviceInfo)base.deviceInformation[chipId]));
                                                        break;
                                                }
                                        // ONENAND, MMC, SD and any other type get no entry, so
                                        // later commands against those chips find no
                                        // BootpartSupport.
                                        case LocalDeviceAccessType.ONENAND:
                                                {
                                                        break;
                                                }
                                        case LocalDeviceAccessType.MMC:
                                        case LocalDeviceAccessType.SD:
                                        default:
                                                {
                                                        break;
                                                }
                                }
                        }
                        return;
                }
                /// <summary>
                /// Creates a partition for an entity target from the first parameter's name, type,
                /// active flag and read-only flag. It then writes the partition's placement back
                /// into the entity in bytes. A target that is not an EntityInfo gets no partition,
                /// and the method still returns true.
                /// </summary>
                public override bool DoCreatePartition(CommandInfo info)
                {
                        long chipId = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).ChipId;
                        LocalDeviceAccessType type = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).Type;
                        RawDeviceInfo raw = (RawDeviceInfo)base.deviceInformation[chipId];
                        RawDeviceDriver driver = PlatformCreator.Instance.GetPlatform().GetRawDeviceDriver(type);
                        Updater.Utils.BootpartSupport bs = (Updater.Utils.BootpartSupport)bootpartLibrary[chipId];
                        driver.Load();
                        long sectorCount = 0;
                        // Only Parameters[0] is used below, and any extra parameters are ignored.
                        // The check runs after driver.Load, so an empty list still loads the
                        // driver before throwing.
                        if (info.Parameters.Count == 0)
                        {
                                throw new UpdaterException("Supply valid parameters for CreatePartition command");
                        }
                        Logger.Instance.Info("Executing CreatePartition command for targetId =" + System.String.Format("0x{0:X}", info.LocalStorageId));
                        object o = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetInfo(info.LocalStorageId);
                        if (o is EntityInfo)
                        {
                                EntityInfo entityInfo = (EntityInfo)o;
                                sectorCount = entityInfo.GetActualLength();
                                // A length of -1 (use the remaining space) is passed through
                                // unchanged. Otherwise the byte length becomes a sector count, so
                                // 1048576 bytes with 512-byte sectors gives 2048.
                                if (sectorCount != Updater.Utils.BootpartSupport.USE_REMAINING_SPACE)
                                {
                                        sectorCount /= raw.SectorSize;
                                }
                                StatusTracker.Instance.TaskDescription = System.String.Format("Create partition {0} ...", entityInfo.Name);
                                StatusTracker.Instance.TaskProgressPercentage = 0;
                                Updater.Utils.PartEntry p = bs.CreatePartition(info.Parameters[0].ParamName, sectorCount, info.Parameters[0].PartitionType, info.Parameters[0].PartitionActive, info.Parameters[0].PartitionReadonly);
                                // Converts the sectors BootpartSupport chose back to bytes. For
                                // example, start sector 2048 with 512-byte sectors sets Offset to
                                // 1048576.
                                entityInfo.Offset = p.Part_StartSector * raw.SectorSize;
                                entityInfo.Length = p.Part_TotalSectors * raw.SectorSize;
                                // This only ever turns the attribute on, so an entity already
                                // marked read-only stays read-only even if the partition is not.
                                if (p.IsReadOnly() == true)
                                {
                                        entityInfo.Attribute = LocalStorageAttributeType.Readonly;
                                }
                                // The parent region now starts at the MBR's logical address and
                                // ends where this partition ends. For example, Offset 1048576 and
                                // Length 4194304 give a region Length of 5242880.
                                entityInfo.ParentRegionInfo.Start = bs.MbrSector.MbrLogicalAddress;
                                entityInfo.ParentRegionInfo.Length = entityInfo.Offset + entityInfo.Length;
                                StatusTracker.Instance.TaskProgressPercentage = 100;
                        }
                        return true;
                }
                public override bool DoFormatPartition(CommandInfo info)
                {
                        long chipId = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).ChipId;
                        LocalDeviceAccessType type = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).Type;
                        RawDeviceInfo raw = (RawDeviceInfo)base.deviceInformation[chipId];
                        RawDeviceDriver driver = PlatformCreator.Instance.GetPlatform().GetRawDeviceDriver(type);
                        BlockDeviceDriver blockDriver = PlatformCreator.Instance.GetPlatform().GetBlockDeviceDriver();
                        Updater.Utils.BootpartSupport bs = (Updater.Utils.BootpartSupport)bootpartLibrary[chipId];
                        return false;
                }
                /// <summary>
                /// Works out the blocks of a command's target: an entity in a BINARY region, a
                /// region, or the whole device. raw_skip tells IsBlockValid to skip reserved blocks
                /// as well as bad ones.
                /// </summary>
                private void GetTargetBlocks(CommandInfo info, RawDeviceInfo raw, ref long startBlock, ref long blockCount, ref bool raw_skip)
                {
                        object o = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetInfo(info.LocalStorageId);
                        if (o is EntityInfo)
                        {
                                EntityInfo entityInfo = (EntityInfo)o;
                                // An entity in any other region type leaves all three refs as the
                                // caller set them. DoErase and DoReserve start blockCount at 0, so
                                // in that case no block is touched.
                                if (entityInfo.ParentRegionInfo.Type == RegionType.BINARY)
                                {
                                        // Entity offsets are relative to the region start, and
                                        // both divisions truncate. With 131072-byte blocks, region
                                        // start 262144 plus offset 131072 gives block 3, and a
                                        // 200000-byte length covers only 1 whole block.
                                        startBlock = (entityInfo.ParentRegionInfo.Start + entityInfo.Offset) / raw.BlockSize;
                                        blockCount = entityInfo.GetActualLength() / raw.BlockSize;
                                        raw_skip = false;
                                        entityInfo.DumpEntityInfo("\t");
                                }
                        }
                        else
                        {
                                if (o is RegionInfo)
                                {
                                        RegionInfo regionInfo = (RegionInfo)o;
                                        // An OS region always spans the whole device, with
                                        // reserved blocks skipped as well as bad ones.
                                        if (regionInfo.Type == RegionType.OS)
                                        {
                                                raw_skip = true;
                                                startBlock = 0;
                                                blockCount = raw.BlocksPerDevice;
                                        }
                                        else
                                        {
                                                if (regionInfo.Type == RegionType.BINARY)
                                                {
                                                        raw_skip = false;
                                                        startBlock = regionInfo.Start / raw.BlockSize;
                                                        blockCount = regionInfo.GetActualLength() / raw.BlockSize;
                                                }
                                                else
                                                {
                                                        // Reserved regions and any unknown region type throw
                                                        // here, before the region is dumped to the log.
                                                        if (regionInfo.Type == RegionType.RESERVED)
                                                        {
                                                                throw new UpdaterException("Can't erase reserved region !!!");
                                                        }
                                                        else
                                                        {
                                                                throw new UpdaterException("Undefined region type is detected. Can't perfom the operation !!!");
                                                        }
                                                }
                                        }
                                        regionInfo.DumpRegionInfo("\t");
                                }
                                else
                                {
                                        // A device target covers every block with only bad blocks
                                        // skipped. A target of any other kind leaves the refs
                                        // unchanged.
                                        if (o is DeviceInfo)
                                        {
                                                startBlock = 0;
                                                blockCount = raw.BlocksPerDevice;
                                                raw_skip = false;
                                        }
                                }
                        }
                }
                /// <summary>
                /// Erases the block range that GetTargetBlocks gives for the target, skipping
                /// blocks IsBlockValid rejects, and returns true once the loop ends.
                /// </summary>
                public override bool DoErase(CommandInfo info)
                {
                        long chipId = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).ChipId;
                        LocalDeviceAccessType type = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).Type;
                        RawDeviceInfo raw = (RawDeviceInfo)base.deviceInformation[chipId];
                        RawDeviceDriver driver = PlatformCreator.Instance.GetPlatform().GetRawDeviceDriver(type);
                        Updater.Utils.BootpartSupport bs = (Updater.Utils.BootpartSupport)bootpartLibrary[chipId];
                        // The cast throws if the driver's access object is not a NandFMDAccess.
                        NandFMDAccess da = (NandFMDAccess)driver.DeviceAccess;
                        bool raw_skip = false;
                        driver.Load();
                        long startBlock = 0;
                        long blockCount = 0;
                        Logger.Instance.Info("Executing ERASE command for targetId =" + System.String.Format("0x{0:X}", info.LocalStorageId));
                        GetTargetBlocks(info, raw, ref startBlock, ref blockCount, ref raw_skip);
                        StatusTracker.Instance.TaskDescription = "Erasing NAND...";
                        StatusTracker.Instance.TaskProgressPercentage = 0;
                        // When a block is rejected, blockCount is increased so the range reaches
                        // past it and the requested number of good blocks still gets erased, up to
                        // the device's end. As a result, the progress divisor grows along with it.
                        for (int i = 0; i < blockCount && startBlock + i < raw.BlocksPerDevice; i++)
                        {
                                if (bs.IsBlockValid(startBlock + i, raw_skip) == true)
                                {
                                        da.EraseBlock(chipId, startBlock + i);
                                        StatusTracker.Instance.TaskProgressPercentage = (int)((100 * i) / (blockCount));
                                }
                                else
                                {
                                        // For example, startBlock 10 and blockCount 4 with block
                                        // 12 rejected raise blockCount to 5, so blocks 10, 11, 13
                                        // and 14 are erased.
                                        blockCount++;
                                }
                        }
                        StatusTracker.Instance.TaskProgressPercentage = 100;
                        return true;
                }
                /// <summary>
                /// Marks the target's blocks as reserved in their FMD block status, without erasing
                /// or writing their contents.
                /// </summary>
                public override bool DoReserve(CommandInfo info)
                {
                        long chipId = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).ChipId;
                        LocalDeviceAccessType type = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).Type;
                        RawDeviceInfo raw = (RawDeviceInfo)base.deviceInformation[chipId];
                        RawDeviceDriver driver = PlatformCreator.Instance.GetPlatform().GetRawDeviceDriver(type);
                        Updater.Utils.BootpartSupport bs = (Updater.Utils.BootpartSupport)bootpartLibrary[chipId];
                        NandFMDAccess da = (NandFMDAccess)driver.DeviceAccess;
                        bool raw_skip = false;
                        driver.Load();
                        long startBlock = 0;
                        long blockCount = 0;
                        Logger.Instance.Info("Executing RESERVE command for targetId =" + System.String.Format("0x{0:X}", info.LocalStorageId));
                        GetTargetBlocks(info, raw, ref startBlock, ref blockCount, ref raw_skip);
                        StatusTracker.Instance.TaskDescription = "Reserving NAND blocks...";
                        StatusTracker.Instance.TaskProgressPercentage = 0;
                        // The same blocks as DoErase, with the marks a block already has kept.
                        for (int i = 0; i < blockCount && startBlock + i < raw.BlocksPerDevice; i++)
                        {
                                if (bs.IsBlockValid(startBlock + i, raw_skip) == true)
                                {
                                        // Read-modify-write: OR-ing in the reserved flag keeps
                                        // every flag the block already carried, such as read-only.
                                        long status = 0;
                                        da.GetBlockStatus(chipId, startBlock + i, ref status);
                                        da.SetBlockStatus(chipId, startBlock + i, status | (long)FMDBlockStatus.BLOCK_STATUS_RESERVED);
                                        StatusTracker.Instance.TaskProgressPercentage = (int)((100 * i) / (blockCount));
                                }
                                else
                                {
                                        // A rejected block is neither read nor marked; the range
                                        // grows past it exactly as in DoErase.
                                        blockCount++;
                                }
                        }
                        StatusTracker.Instance.TaskProgressPercentage = 100;
                        return true;
                }
                /// <summary>
                /// Writes an entity's source file to flash, starting at the region start plus the
                /// entity offset, one chunk at a time. The entity type picks the partition write
                /// path or the reserved write path, and every write carries the same block status
                /// flags. Only EntityInfo targets are written; any other target returns true with
                /// nothing stored.
                /// </summary>
                public override bool DoStore(CommandInfo info)
                {
                        long chipId = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).ChipId;
                        LocalDeviceAccessType type = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).Type;
                        RawDeviceInfo raw = (RawDeviceInfo)base.deviceInformation[chipId];
                        RawDeviceDriver driver = PlatformCreator.Instance.GetPlatform().GetRawDeviceDriver(type);
                        Updater.Utils.BootpartSupport bs = (Updater.Utils.BootpartSupport)bootpartLibrary[chipId];
                        driver.Load();
                        // attr collects FMD block status flags and is passed to each write as a
                        // byte. It stays 0 unless some attribute below sets it.
                        long attr = 0;
                        long lAddr = 0;
                        long length = 0;
                        ChunkData chunk = new ChunkData((UInt32)raw.BlockSize, (UInt32)(raw.SectorsPerBlock * raw.SectorMetaDataSize));
                        // Only the first parameter's OemAttribute counts. Reserved_Readonly sets
                        // both flags, Reserved and Readonly set one each, and anything else leaves
                        // attr at 0.
                        if (info.Parameters.Count > 0)
                        {
                                if (info.Parameters[0].OemAttribute == CommandParameterOemAttribute.Reserved_Readonly)
                                {
                                        attr = (long)(FMDBlockStatus.BLOCK_STATUS_RESERVED | FMDBlockStatus.BLOCK_STATUS_READONLY);
                                }
                                else
                                {
                                        if (info.Parameters[0].OemAttribute == CommandParameterOemAttribute.Reserved)
                                        {
                                                attr = (long)FMDBlockStatus.BLOCK_STATUS_RESERVED;
                                        }
                                        else
                                        {
                                                if (info.Parameters[0].OemAttribute == CommandParameterOemAttribute.Readonly)
                                                {
                                                        attr = (long)FMDBlockStatus.BLOCK_STATUS_READONLY;
                                                }
                                        }
                                }
                        }
                        object o = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetInfo(info.LocalStorageId);
                        Logger.Instance.Info("Executing STORE command for targetId =" + System.String.Format("0x{0:X}", info.LocalStorageId));
                        if (o is EntityInfo)
                        {
                                EntityInfo entityInfo = (EntityInfo)o;
                                // An explicit OEM attribute takes precedence. The entity's own
                                // read-only attribute applies only when no OEM attribute set any
                                // flag.
                                if ((attr == 0) && (entityInfo.Attribute == LocalStorageAttributeType.Readonly))
                                {
                                        attr = (long)FMDBlockStatus.BLOCK_STATUS_READONLY;
                                }
                                entityInfo.DumpEntityInfo("\t");
                                lAddr = entityInfo.ParentRegionInfo.Start + entityInfo.Offset;
                                length = entityInfo.GetActualLength();
                                // A source file larger than the entity's actual length is refused
                                // before any reader is opened or any byte is written.
                                if (length < entityInfo.SourceInfo.ResolveSourceFileSize())
                                {
                                        throw new UpdaterException(System.String.Format("The length of  file ({0}) is biger than specified entity. Reconsider chip layout", entityInfo.SourceInfo.ResolveSourceFileName()));
                                }
                                RemoteContentReader reader;
                                // Bin-format sources go through NKRemoteContentReader, and every
                                // other format is read raw.
                                if (entityInfo.SourceInfo.FileFormat == RemoteSourceFileFormat.Bin)
                                {
                                        reader = new Updater.NKRemoteContentReader();
                                }
                                else
                                {
                                        reader = new Updater.RawRemoteContentReader();
                                }
                                reader.OpenContentReader(entityInfo.SourceInfo.ResolveSourceFileName());
                                long written = 0;
                                long remLength = 0;
                                StatusTracker.Instance.TaskDescription = System.String.Format("Storing {0} to  NAND...", entityInfo.SourceInfo.ResolveSourceFileName());
                                StatusTracker.Instance.TaskProgressPercentage = 0;
                                // Aligns the writes to the chunk's allocated length. With an
                                // allocated length of 131072 and lAddr 196608, remLength is 65536,
                                // so the short first chunk ends on the boundary at 262144 and
                                // every later chunk starts aligned. An aligned lAddr gives
                                // remLength equal to the allocated length and skips this step.
                                remLength = chunk.AllocatedLength - (lAddr % chunk.AllocatedLength);
                                if (remLength < chunk.AllocatedLength)
                                {
                                        reader.ReadChunkData(chunk, remLength);
                                        if (entityInfo.Type == EntityType.Partition)
                                        {
                                                bs.WriteFalData(lAddr, chunk.Length, chunk.DataBuffer, (Byte)attr);
                                        }
                                        else
                                        {
                                                bs.WriteReservedData(lAddr, chunk.Length, chunk.DataBuffer, (Byte)attr);
                                        }
                                        written += chunk.Length;
                                        // written counts the bytes actually read, so the next
                                        // write starts right after this short chunk and progress
                                        // uses the true total.
                                        StatusTracker.Instance.TaskProgressPercentage = (int)(100 * written / length);
                                }
                                // Runs until the reader reports end of file. Each write uses the
                                // length its read returned, so a short last chunk writes only the
                                // bytes it holds.
                                while (reader.IsEOFReached() == false)
                                {
                                        reader.ReadChunkData(chunk);
                                        if (entityInfo.Type == EntityType.Partition)
                                        {
                                                bs.WriteFalData(lAddr + written, chunk.Length, chunk.DataBuffer, (Byte)attr);
                                        }
                                        else
                                        {
                                                bs.WriteReservedData(lAddr + written, chunk.Length, chunk.DataBuffer, (Byte)attr);
                                        }
                                        written += chunk.Length;
                                        StatusTracker.Instance.TaskProgressPercentage = (int)(100 * written / length);
                                }
                                StatusTracker.Instance.TaskProgressPercentage = 100;
                                reader.Close();
                        }
                        return true;
                }
                /// <summary>
                /// Copies an entity's or region's span from flash into a new file. The file is
                /// named after the source file with .upload appended, and the span is read one
                /// whole block at a time, then any remainder.
                /// </summary>
                public override bool DoUpload(CommandInfo info)
                {
                        long chipId = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).ChipId;
                        LocalDeviceAccessType type = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).Type;
                        RawDeviceInfo raw = (RawDeviceInfo)base.deviceInformation[chipId];
                        RawDeviceDriver driver = PlatformCreator.Instance.GetPlatform().GetRawDeviceDriver(type);
                        Updater.Utils.BootpartSupport bs = (Updater.Utils.BootpartSupport)bootpartLibrary[chipId];
                        driver.Load();
                        long startAddress = 0;
                        long entLength = 0;
                        string uploadFile = "";
                        ChunkData chunk = new ChunkData((UInt32)raw.BlockSize, (UInt32)(raw.SectorsPerBlock * raw.SectorMetaDataSize));
                        Logger.Instance.Info("Executing UPLOAD command for targetId =" + System.String.Format("0x{0:X}", info.LocalStorageId));
                        object o = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetInfo(info.LocalStorageId);
                        if (o is EntityInfo)
                        {
                                EntityInfo entityInfo = (EntityInfo)o;
                                startAddress = entityInfo.ParentRegionInfo.Start + entityInfo.Offset;
                                entLength = entityInfo.GetActualLength();
                                uploadFile = entityInfo.SourceInfo.ResolveSourceFileName() + ".upload";
                        }
                        else
                        {
                                if (o is RegionInfo)
                                {
                                        RegionInfo regionInfo = (RegionInfo)o;
                                        startAddress = regionInfo.Start;
                                        entLength = regionInfo.GetActualLength();
                                        uploadFile = regionInfo.SourceInfo.ResolveSourceFileName() + ".upload";
                                }
                        }
                        // FileMode.Create replaces any existing file of that name.
                        System.IO.BinaryWriter writer = new System.IO.BinaryWriter(new System.IO.FileStream(uploadFile, System.IO.FileMode.Create));
                        // For example, 300000 bytes with 131072-byte blocks gives two whole-block
                        // reads, at startAddress and startAddress + 131072. A 37856-byte tail is
                        // then read at startAddress + 262144.
                        long blockCount = entLength / raw.BlockSize;
                        StatusTracker.Instance.TaskDescription = System.String.Format("Uploading from NAND to {0} ...", uploadFile);
                        StatusTracker.Instance.TaskProgressPercentage = 0;
                        for (long i = 0; i < blockCount; i++)
                        {
                                bs.ReadData(startAddress + (i * raw.BlockSize), raw.BlockSize, chunk.DataBuffer, chunk.MetaDataBuffer, false);
                                writer.Write(chunk.DataBuffer, 0, (int)chunk.AllocatedLength);
                                StatusTracker.Instance.TaskProgressPercentage = (int)((100 * i) / (blockCount));
                        }
                        if (entLength % raw.BlockSize > 0)
                        {
                                bs.ReadData(startAddress + (blockCount * raw.BlockSize), entLength % raw.BlockSize, chunk.DataBuffer, chunk.MetaDataBuffer, false);
                                writer.Write(chunk.DataBuffer, 0, (int)(entLength % raw.BlockSize));
                        }
                        StatusTracker.Instance.TaskProgressPercentage = 100;
                        writer.Close();
                        return true;
                }
                public override bool DoUpdate(CommandInfo info)
                {
                        long chipId = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).ChipId;
                        LocalDeviceAccessType type = Updater.UpdaterInfo.Instance.LocalStorage.GetTargetDevice(info.LocalStorageId).Type;
                        RawDeviceInfo raw = (RawDeviceInfo)base.deviceInformation[chipId];
                        RawDeviceDriver driver = PlatformCreator.Instance.GetPlatform().GetRawDeviceDriver(type);
                        Updater.Utils.BootpartSupport bs = (Updater.Utils.BootpartSupport)bootpartLibrary[chipId];
                        Logger.Instance.Info("Executing UPDATE command for targetId =" + System.String.Format("0x{0:X}", info.LocalStorageId));
                        return false;
                }
                /// <summary>
                /// Starts do.exe with the argument reboot and returns true at once. Process.Start
                /// does not wait for the process, so 100 percent means only that the process was
                /// launched.
                /// </summary>
                public override bool DoReset(CommandInfo info)
                {
                        Logger.Instance.Info("Executing RESET command for targetId =" + System.String.Format("0x{0:X}", info.LocalStorageId));
                        StatusTracker.Instance.TaskDescription = System.String.Format("Reseting the platform ...");
                        StatusTracker.Instance.TaskProgressPercentage = 0;
                        Logger.Instance.Info("Invoking external application [do.exe reboot]");
                        System.Diagnostics.Process.Start("do.exe", "reboot");
                        StatusTracker.Instance.TaskProgressPercentage = 100;
                        return true;
                }
        }
}
