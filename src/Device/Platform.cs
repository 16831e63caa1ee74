/*
 * Holds a platform's raw device drivers, block device driver and command implementer, and requires
 * subclasses to supply the script loader policy and the registry paths of both driver kinds. Raw
 * drivers are looked up by LocalDeviceAccessType. A type with no entry throws UpdaterException
 * instead of returning null.
 */
using System;
using System.Collections;

namespace Updater.Device
{
        public abstract class Platform
        {
                /// <summary>
                /// Keyed by LocalDeviceAccessType; each value is cast to RawDeviceDriver when it is
                /// looked up.
                /// </summary>
                protected System.Collections.Hashtable _rawDeviceDrivers;
                protected BlockDeviceDriver _blockDeviceDriver;
                protected PlatformCommandImplementer _commandImplementer;
                /// <summary>
                /// Forwards to the driver registered for the type, passing the chip id through
                /// unchanged.
                /// </summary>
                public RawDeviceInfo GetRawDeviceInfo(LocalDeviceAccessType type, long chipId)
                {
                        if (this._rawDeviceDrivers.ContainsKey(type) == true)
                        {
                                return ((RawDeviceDriver)this._rawDeviceDrivers[type]).GetRawDeviceInfo(chipId);
                        }
                        else
                        {
                                throw new UpdaterException("Device type is not supported for current platform");
                        }
                }
                public RawDeviceDriver GetRawDeviceDriver(LocalDeviceAccessType type)
                {
                        if (this._rawDeviceDrivers.ContainsKey(type) == true)
                        {
                                return (RawDeviceDriver)this._rawDeviceDrivers[type];
                        }
                        else
                        {
                                throw new UpdaterException("Device type is not supported for current platform");
                        }
                }
                /// <summary>
                /// Returns the field as it stands, with none of the checks the raw driver lookups
                /// make.
                /// </summary>
                public BlockDeviceDriver GetBlockDeviceDriver()
                {
                        return _blockDeviceDriver;
                }
                public PlatformCommandImplementer GetCommandImplementer()
                {
                        return _commandImplementer;
                }
                /// <summary>
                /// True on any operating system other than Windows CE.
                /// </summary>
                public bool IsX86TestMode()
                {
                        System.OperatingSystem os = Environment.OSVersion;
                        if (os.Platform == PlatformID.WinCE)
                        {
                                return false;
                        }
                        return true;
                }
                public abstract ScriptLoaderPolicy GetScriptLoaderPolicy();
                public abstract string GetRawDeviceDriverRegistryPath();
                public abstract string GetBlockDeviceDriverRegistryPath();
        }
}
