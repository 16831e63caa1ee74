namespace Updater.Device.CM_T35
{
    /// <summary>
    /// Control codes of the board's FMD wrapper driver (RAW0:), each
    /// CTL_CODE(FILE_DEVICE_UNKNOWN, 0x800 + n, METHOD_BUFFERED, FILE_ANY_ACCESS).
    /// </summary>
    public class CMT35PlatformInfo
    {
        public const uint IOCTL_FMD_GET_INFO_WRAPPER = 0x00222000;
        public const uint IOCTL_FMD_READ_SECTOR_WRAPPER = 0x00222004;
        public const uint IOCTL_FMD_WRITE_SECTOR_WRAPPER = 0x00222008;
        public const uint IOCTL_FMD_GET_BLOCK_STATUS_WRAPPER = 0x0022200C;
        public const uint IOCTL_FMD_SET_BLOCK_STATUS_WRAPPER = 0x00222010;
        public const uint IOCTL_FMD_ERASE_BLOCK_WRAPPER = 0x00222014;
    }
}
