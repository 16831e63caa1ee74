/*
 * Keeps one shared handle on the storage that update files are read from. SetupRemoteAccess stores
 * the access info, picks a local mounter for USB, SD and Local device types, mounts it and marks
 * the instance Valid. The path helpers then resolve file names against the stored MountPath, so
 * they expect setup to have run with non-null info.
 */
using System;
using System.IO;

using Updater.Utils;

namespace Updater
{
    #region class RemoteStorageAccess

    public sealed class RemoteStorageAccess
    {
        /// <summary>
        /// Created eagerly; the constructor is public, so other instances can exist, each with its
        /// own state.
        /// </summary>
        private static RemoteStorageAccess _instance = new RemoteStorageAccess();

        private RemoteStorageAccessInfo _info;
        private RemoteStorageMounter _mounter;

        /// <summary>
        /// Becomes true only through a successful SetupRemoteAccess or the Valid setter; a later
        /// failed setup does not reset it.
        /// </summary>
        private bool _valid;

        #region Ctors

        /// <summary>
        /// Default ctor.
        /// </summary>
        public RemoteStorageAccess()
        {
            _valid = false;
        }

        #endregion // Ctors

        #region Properties

        /// <summary>
        /// Instance property.
        /// </summary>
        public static RemoteStorageAccess Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Remote Access Info
        /// </summary>
        public RemoteStorageAccessInfo AccessInfo
        {
            get
            {
                return _info;
            }

            set
            {
                _info = value;
            }
        }

        /// <summary>
        /// is Remote Storage valid.
        /// </summary>
        public bool Valid
        {
            get
            {
                return _valid;
            }
            set
            {
                _valid = value;
            }
        }

        #endregion

        #region Methods

        public bool SetupRemoteAccess(RemoteStorageAccessInfo accessInfo)
        {
            // The info is stored before the null check, so a null argument clears earlier info and
            // the path helpers' reads of _info.MountPath would then throw.
            _info = accessInfo;
            if (accessInfo == null)
            {
                return false;
            }
            if (_info.DeviceType == RemoteStorageDeviceType.USB ||
                _info.DeviceType == RemoteStorageDeviceType.SD ||
                _info.DeviceType == RemoteStorageDeviceType.Local)
            {
                _mounter = new RemoteStorageMounterLocal(_info);
            }

            // _mounter is assigned only for the three types above; for any other type it keeps its
            // previous value, and it is null on a first call.
            if (_mounter == null)
            {
                return false;
            }

            if (!_mounter.mountStorage())
            {
                return false;
            }

            Valid = true;

            return true;
        }

        /// <summary>
        /// Treats the path as USB storage, which takes the local mounter branch.
        /// </summary>
        public bool SetupRemoteAccess(string mountPath)
        {
            RemoteStorageAccessInfo info = new RemoteStorageAccessInfo();
            info.MountPath = mountPath;
            info.DeviceType = RemoteStorageDeviceType.USB;

            return SetupRemoteAccess(info);
        }

        public bool isInstanceValid()
        {
            if (Directory.Exists(_info.MountPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// no-op function to be implemented in device abstraction layer
        /// </summary>
        public void mountRemoteMedia()
        {
        } //mountRemoteMedia

        public void dismountRemoteMedia()
        {
        } //dismountRemoteMedia()

        public string getFullFilePath(string fileName)
        {
            if (fileName.IndexOf(_info.MountPath) != -1)
            {
                return fileName;
            }

            string mountPath = _info.MountPath;

            if (!mountPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                mountPath += Path.DirectorySeparatorChar;

            string fullPath = mountPath + fileName;

            return fullPath;
        }

        public long getFileSize(string fileName)
        {
            // FileInfo.Length throws FileNotFoundException if the resolved file does not exist.
            FileInfo info = new FileInfo(getFullFilePath(fileName));
            return info.Length;
        }

        #endregion // Methods
    }

    #endregion class RemoteStorageAccess
}
