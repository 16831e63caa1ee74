/*
 * Loads and unloads device drivers described by a registry key under HKEY_LOCAL_MACHINE. Load
 * first writes the key's Flags value, then activates the driver through PlatformNativeAccess and
 * records the handle; Unload deactivates that handle and, only on success, writes the skip-load
 * flag value and clears IsLoaded. RawDeviceDriver adds an access object and a per-chip cache of
 * RawDeviceInfo, while BlockDeviceDriver adds nothing to the base.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Updater.Device
{
    public abstract class DeviceDriver
    {
        internal const string REGISTRY_BUILTIN_FLAG_NAME = "Flags";
        internal const UInt32 REGISTRY_FLAG_VALUE_LOAD = 0x00;
        internal const UInt32 REGISTRY_FLAG_VALUE_SKIP_LOAD = 0x04;
        internal const int ERROR_DEVICE_IN_USE = 2404;

        private string _registryPath;
        private IntPtr _driverHandle;
        protected bool _isLoaded;
      
        public DeviceDriver(string registryPath)
        {
            this._registryPath = registryPath;
            this._isLoaded = false;
            this._driverHandle = IntPtr.Zero;
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
        }

        private void SetDriverFlags(UInt32 flags)
        {
            // The key is opened writable; if it is absent nothing is written and no error is
            // raised, so activation still goes ahead.
            RegistryKey driverKey = Registry.LocalMachine.OpenSubKey(_registryPath, true);

            if (driverKey != null)
            {
                driverKey.SetValue(REGISTRY_BUILTIN_FLAG_NAME, flags, RegistryValueKind.DWord);
                driverKey.Close();
            }
        }

        public void Load()
        {
            this.SetDriverFlags(REGISTRY_FLAG_VALUE_LOAD);

            // A zero handle is treated as failure, and the Win32 last error then decides between
            // counting the driver as already loaded and throwing.
            _driverHandle = PlatformNativeAccess.ActivateDeviceEx(_registryPath, IntPtr.Zero, 0, IntPtr.Zero);
            if (_driverHandle.Equals(IntPtr.Zero))
            {
                int error = Marshal.GetLastWin32Error();
                // The device-in-use error counts as loaded, but _driverHandle stays zero, so a
                // later Unload skips deactivation and leaves the flags and IsLoaded unchanged.
                if (error == ERROR_DEVICE_IN_USE)
                {
                    _isLoaded = true;
                    return;
                }
                throw new System.ComponentModel.Win32Exception(error);
            }

            _isLoaded = true;
        }

        public void Unload()
        {
            // Only a handle obtained by this object's Load is deactivated; when DeactivateDevice
            // returns false the driver stays marked loaded.
            if (!_driverHandle.Equals(IntPtr.Zero))
            {
                if (PlatformNativeAccess.DeactivateDevice(_driverHandle))
                {
                    this.SetDriverFlags(REGISTRY_FLAG_VALUE_SKIP_LOAD);
                    _isLoaded = false;
                }
            }
        }
    }

    public abstract class RawDeviceDriver : DeviceDriver
    {
        protected RawDeviceAccess _deviceAccessInterface;
        protected Hashtable _cachedAccessInfo;

        public RawDeviceDriver(string registryPath)
            : base(registryPath)
        {
            _cachedAccessInfo = new Hashtable();
        }

        /// <summary>
        /// Results are cached per chip id, so the access object is asked at most once per chip for
        /// the life of this driver; a null result is cached too, because Hashtable accepts null
        /// values.
        /// </summary>
        public RawDeviceInfo GetRawDeviceInfo(long chipId)
        {
            if(_cachedAccessInfo.ContainsKey(chipId))
                return (RawDeviceInfo)_cachedAccessInfo[chipId];
            
            RawDeviceInfo info = _deviceAccessInterface.GetRawDeviceInfo(chipId);
            _cachedAccessInfo.Add(chipId, info);
            return info;
        }

        public RawDeviceAccess DeviceAccess
        {
            get { return _deviceAccessInterface; }
            set { _deviceAccessInterface = value; }
        }

        /// <summary>
        /// Platform-specific setup hook; the CM_T35 subclass leaves it empty.
        /// </summary>
        public abstract void Init();
    }
}

namespace Updater.Device
{
    /// <summary>
    /// The platform's block (file system) driver, loaded through its registry key.
    /// </summary>
    public class BlockDeviceDriver : DeviceDriver
    {
        public BlockDeviceDriver(string registryPath)
            : base(registryPath)
        {
        }
    }
}
