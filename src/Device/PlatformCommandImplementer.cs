/*
 * Base for the platform code that carries out each command type. Before commands run,
 * PrepareForCommandExecution visits every device in the storage description, loads the raw driver
 * for its access type, reads the chip's RawDeviceInfo into deviceInformation keyed by chip id, and
 * unloads the driver again; the Do methods are left to each platform.
 */
using System;
using System.Collections;

namespace Updater.Device
{
    public abstract class PlatformCommandImplementer
    {
        protected Hashtable deviceInformation;

        public PlatformCommandImplementer()
        {
            deviceInformation = new Hashtable();
        }

        public virtual void PrepareForCommandExecution(LocalStorageInfo storageInfo)
        {
            long chipid;
            LocalDeviceAccessType devType;

            foreach (DeviceInfo device in storageInfo.Devices)
            {
                chipid = device.ChipId;
                devType = device.Type;

                Platform platform = PlatformCreator.Instance.GetPlatform();
                RawDeviceDriver driver = platform.GetRawDeviceDriver(devType);
                driver.Load();
                try
                {
                    // Hashtable.Add throws ArgumentException if two devices share a chip id or the
                    // method runs twice, and the finally still unloads the driver. The access
                    // object is called directly, so the driver's own cache is not used.
                    deviceInformation.Add(chipid, driver.DeviceAccess.GetRawDeviceInfo(chipid));
                }
                finally
                {
                    driver.Unload();
                }
            }
        }

        public abstract bool DoCreatePartition(CommandInfo info);
        public abstract bool DoFormatPartition(CommandInfo info);
        public abstract bool DoErase(CommandInfo info);
        public abstract bool DoStore(CommandInfo info);
        public abstract bool DoUpload(CommandInfo info);
        public abstract bool DoUpdate(CommandInfo info);
        public abstract bool DoReserve(CommandInfo info);
        public abstract bool DoReset(CommandInfo info);
    }
}
