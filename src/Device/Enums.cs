/*
 * Named constants for the updater: flash block status values, log levels, the sections of an
 * updater script, storage and device kinds, partition and region types, command kinds and
 * parameter types, source file formats and signatures, and negative sentinel values. Members with
 * no explicit value count up from 0 in declaration order. So the first member of each such enum is
 * its default(T) value.
 */
using System;

namespace Updater.Device
{
    /// <summary>
    /// Backed by long. Every nonzero member is a different power of two (1, 2, 4, 8, 16), so
    /// several conditions can be combined with OR and each one tested with a bitwise AND. VALID is
    /// 0, the value with no bit set and the default for an uninitialized status.
    /// </summary>
    public enum FMDBlockStatus : long
    {
        /// <summary>
        /// valid or writeable block 
        /// </summary>
        BLOCK_STATUS_VALID      = 0,

        /// <summary>
        /// erased block 
        /// </summary>
        BLOCK_STATUS_UNKNOWN    = 1,

        /// <summary>
        /// block is defected 
        /// </summary>
        BLOCK_STATUS_BAD        = 2,

        /// <summary>
        /// read-only block 
        /// </summary>
        BLOCK_STATUS_READONLY   = 4,
        
        /// <summary>
        /// reserved for system 
        /// </summary>
        BLOCK_STATUS_RESERVED   = 8,

        /// <summary>
        /// XIP content is defected, i.e. executing XIP code is critical! 
        /// </summary>
        BLOCK_STATUS_XIP        = 16
    }
}

namespace Updater
{
    /// <summary>
    /// Numbers rise from None (0) to Debug (4), so a larger value stands for more detailed output.
    /// </summary>
    public enum LogVerbosity
    {
        None    =   0,
        Error   =   1,
        Warning =   2,
        Info    =   3,
        Debug   =   4
    }

    /// <summary>
    /// Its four members match the four parts that XmlScriptInfo builds and parses: logger, local
    /// storage, remote storage access and commands.
    /// </summary>
    public enum UpdaterInfoType
    {
        Logger,
        LocalStorage,
        RemoteStorageAccess,
        Commands
    }

    public enum RemoteStorageDeviceType
    {
        Undefined,
        Local,
        USB,
        SD,
        Network
    }

    public enum LocalDeviceAccessType
    {
        /// <summary>
        /// The device is a NAND based device
        /// </summary>
        NAND,
        /// <summary>
        /// The device is a NOR based device
        /// </summary>
        NOR,
        ONENAND,
        MMC,
        SD
    }

    public enum CommandParameterPartitionType
    {
        Binary,
        BinFS,
        FatDOS3,
        FatDOS4,
        FatDOS32,
        ImgFS,
        BootSection
    }

    public enum RegionType
    {
        BINARY,
        OS,
        RESERVED
    }

    public enum LocalStorageAttributeType
    {
        Normal,
        Readonly,
        HardwareWriteProtection
    }

    public enum CommandParameterParamType
    {
        Undefined,
        String,
        Number
    }

    public enum CommandParameterBlockStatus
    {
        Normal,
        Reserved,
        Readonly
    }

    /// <summary>
    /// The implicit values are Normal 0, Reserved 1, Readonly 2 and Reserved_Readonly 3. The last
    /// one equals Reserved OR Readonly (1 | 2 = 3), although the enum has no Flags attribute.
    /// </summary>
    public enum CommandParameterOemAttribute
    {
        Normal,
        Reserved,
        Readonly,
        Reserved_Readonly
    }

    public enum RemoteSourceFileFormat
    {
        Raw,
        Bin,
        Data,
        Zip,
        Cab
    }

    public enum RemoteSourceFileSignature
    {
        None,
        NK,
        Eboot,
        Uboot,
        Xldr,
        SignedNK,
        SignedEboot
    }

    public enum CommandSubType
    {
        Undefined = 0,
        Raw = 1,
        Dio = 2,
        Debug = 3,
        Data = 4
    }

    /// <summary>
    /// Explicit values 0 to 9. Undefined is 0, so a CommandType field that was never assigned reads
    /// as Undefined.
    /// </summary>
    public enum CommandType
    {
        Undefined = 0,
        Erase = 1,
        CreatePartition = 2,
        FormatPartition = 3,
        Store = 4,
        UpdateParameters = 5,
        Upload = 6,
        Reset = 7,
        Reserve = 8,
        Shutdown = 9
    }

    public enum EntityType
    {
        Raw,
        Uboot,
        UbootParameters,
        Eboot,
        EbootParameters,
        Xldr,
        MediaLayout,
        Partition,
        PartitionTable
    }

    /// <summary>
    /// All members are negative and distinct, so each one marks a different missing value (start,
    /// length, file, block size, sector size). Being long-backed, a cast member fits an Int64 field
    /// without narrowing.
    /// </summary>
    public enum UndefinedValues : long
    {
        UndefinedValue = -1,
        UndefinedStartValue = -2,
        UndefinedLengthValue = -3,
        UndefinedFileValue = -4,
        UndefinedBlockSizeValue = -5,
        UndefinedSectorSizeValue = -6,
        ValidValue = -10
    }
}
