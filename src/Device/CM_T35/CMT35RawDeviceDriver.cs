/*
 * A RawDeviceDriver whose constructor installs a CMT35NandFMDAccess as the access object used by
 * GetRawDeviceInfo and DeviceAccess; Init needs no further setup.
 */
namespace Updater.Device.CM_T35
{
    public class CMT35RawDeviceDriver : RawDeviceDriver
    {
        public CMT35RawDeviceDriver(string registryPath)
            : base(registryPath)
        {
            _deviceAccessInterface = new CMT35NandFMDAccess();
        }

        public override void Init()
        { }
    }
}
