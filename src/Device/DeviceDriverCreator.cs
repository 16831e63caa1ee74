/*
 * Abstract factory base that keeps the Platform it was built for, so subclasses can produce the
 * raw driver for a requested LocalDeviceAccessType and the block driver.
 */
namespace Updater.Device
{
    public abstract class DeviceDriverCreator
    {
        protected Platform _platform;

        public DeviceDriverCreator(Platform platform)
        {
            _platform = platform;
        }

        public abstract RawDeviceDriver InitializeRawDeviceDriver(LocalDeviceAccessType type);
        public abstract BlockDeviceDriver InitializeBlockDeviceDriver();

    }
}
