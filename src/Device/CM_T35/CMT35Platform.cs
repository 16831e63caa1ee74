/*
 * Describes the CM-T35 board to the updater. The constructor builds the single NAND raw driver,
 * the block driver and the command implementer. The drivers come from CMT35DeviceDriverCreator,
 * which reads the driver registry paths back from the platform it is given, so those overrides
 * must not depend on state the constructor has not set yet. GetScriptLoaderPolicy lists the SD
 * card before the USB disk, with the one default script name.
 */
using System.Collections;

namespace Updater.Device.CM_T35
{
    /// <summary>
    /// The CM-T35 board: one NAND chip behind its raw driver, the block driver, the command
    /// implementer, and the SD card and USB disk where the script is looked for.
    /// </summary>
    public class CMT35Platform : Platform
    {
        public const string sdCardMountPath = @"\Storage Card";
        public const string usbDiskMountPath = @"\Hard Disk";
        public const string defaultScriptName = "updater.xml";
        public const string rawDeviceDriverRegistryPath = @"Drivers\BuiltIn\NANDRaw";
        public const string blockDeviceDriverRegistryPath = @"Drivers\BuiltIn\NANDFlash";

        /// <summary>
        /// Built during type initialization, so the shared instance sets up its drivers once; the
        /// constructor is public, so any other instance builds its own set.
        /// </summary>
        private static CMT35Platform _instance = new CMT35Platform();

        public CMT35Platform()
        {
            // Passing this lets the creator call the registry-path overrides during construction;
            // they return constants, so this works before the fields below are set.
            CMT35DeviceDriverCreator creator = new CMT35DeviceDriverCreator(this);
            _rawDeviceDrivers = new Hashtable();
            // Only the NAND key is filled, and the creator throws UpdaterException for any other
            // access type.
            _rawDeviceDrivers.Add(LocalDeviceAccessType.NAND, creator.InitializeRawDeviceDriver(LocalDeviceAccessType.NAND));
            _blockDeviceDriver = creator.InitializeBlockDeviceDriver();
            _commandImplementer = new CMT35PlatformCommandImplementer();
        }

        public static CMT35Platform Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// A new policy is built on each call, so a caller may change it without affecting later
        /// calls.
        /// </summary>
        public override ScriptLoaderPolicy GetScriptLoaderPolicy()
        {
            ScriptLoaderPolicy policy = new ScriptLoaderPolicy();

            RemoteStorageAccessInfo sdCard = new RemoteStorageAccessInfo();
            sdCard.DeviceType = RemoteStorageDeviceType.SD;
            sdCard.MountPath = sdCardMountPath;
            policy.AccessInfoList.Add(sdCard);

            RemoteStorageAccessInfo usbDisk = new RemoteStorageAccessInfo();
            usbDisk.DeviceType = RemoteStorageDeviceType.USB;
            usbDisk.MountPath = usbDiskMountPath;
            policy.AccessInfoList.Add(usbDisk);

            policy.DefaultScriptNames.Add(defaultScriptName);
            return policy;
        }

        public override string GetRawDeviceDriverRegistryPath()
        {
            return rawDeviceDriverRegistryPath;
        }

        public override string GetBlockDeviceDriverRegistryPath()
        {
            return blockDeviceDriverRegistryPath;
        }
    }

    /// <summary>
    /// Builds the board's drivers; its flash is NAND only.
    /// </summary>
    public class CMT35DeviceDriverCreator : DeviceDriverCreator
    {
        public CMT35DeviceDriverCreator(Platform platform)
            : base(platform)
        {
        }

        public override RawDeviceDriver InitializeRawDeviceDriver(LocalDeviceAccessType type)
        {
            if (type != LocalDeviceAccessType.NAND)
            {
                throw new UpdaterException("Device type is not supported for current platform");
            }
            return new CMT35RawDeviceDriver(_platform.GetRawDeviceDriverRegistryPath());
        }

        public override BlockDeviceDriver InitializeBlockDeviceDriver()
        {
            return new BlockDeviceDriver(_platform.GetBlockDeviceDriverRegistryPath());
        }
    }
}
