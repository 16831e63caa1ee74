namespace Updater.Device
{
    /// <summary>
    /// Builds the drivers for one platform; subclasses pick the raw driver by access type.
    /// </summary>
    public abstract class DeviceDriverCreator
    {
        protected Platform _platform;

        public DeviceDriverCreator(Platform paltform)
        {
            _platform = paltform;
        }

        public abstract RawDeviceDriver InitilaizeRawDeviceDriver(LocalDeviceAccessType type);
        public abstract BlockDeviceDriver InitilaizeBlockDeviceDriver();

    }
}
