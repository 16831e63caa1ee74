/*
 * Declares the coredll.dll entry points for loading, unloading and controlling stream drivers. It
 * wraps CreateFileW so that opening a device either yields a usable handle or throws with the
 * Win32 error code.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Updater.Device
{
    /// <summary>
    /// Windows CE system calls from coredll.dll.
    /// </summary>
    public class PlatformNativeAccess
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr ActivateDeviceEx(string lpszDevKey, IntPtr lpRegEnts, uint cRegEnts, IntPtr lpvParam);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool DeactivateDevice(IntPtr hDevice);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize,
            IntPtr lpOutBuffer, uint nOutBufferSize, ref uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("coredll.dll", EntryPoint = "CreateFileW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes,
            uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// Opens a stream device such as "RAW0:" for reading and writing.
        /// </summary>
        public static IntPtr OpenDeviceHandle(string deviceName)
        {
            // Share mode 0 asks for sole access while the handle is open, and OPEN_EXISTING makes
            // the call fail instead of creating anything when no such device exists.
            IntPtr handle = CreateFile(deviceName, GENERIC_READ | GENERIC_WRITE, 0, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
            if (handle == INVALID_HANDLE_VALUE)
            {
                // GetLastWin32Error is meaningful here because the import sets SetLastError; it
                // must be read before any other native call can overwrite it.
                throw new InvalidOperationException("Can't open device " + deviceName, new Win32Exception(Marshal.GetLastWin32Error()));
            }
            return handle;
        }
    }
}
