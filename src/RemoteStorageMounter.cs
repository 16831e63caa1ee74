/*
 * Mounters make the source storage described by a RemoteStorageAccessInfo available; the local
 * variant mounts nothing and succeeds only when MountPath already exists as a directory, and its
 * unmount always succeeds.
 */
using System.IO;
using Updater.Device;

namespace Updater
{
    public abstract class RemoteStorageMounter
    {
        protected RemoteStorageAccessInfo _mountInfo;

        public abstract bool mountStorage();
        public abstract bool unmountStorage();
    }

    public class RemoteStorageMounterLocal : RemoteStorageMounter
    {
        public RemoteStorageMounterLocal(RemoteStorageAccessInfo info)
        {
            _mountInfo = info;
        }

        public override bool mountStorage()
        {
            if (Directory.Exists(_mountInfo.MountPath))
                return true;
            return false;
        }

        public override bool unmountStorage()
        {
            return true;
        }
    }
}
