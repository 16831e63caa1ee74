/*
 * Describes the medium the update is read from: its type, name, mount path and, for network media,
 * the log-on details. The backend passes the script's copy to RemoteStorageAccess and to the
 * logger. A platform's script policy builds its own entries with only the type and mount path set.
 */
namespace Updater
{
    /// <summary>
    /// The medium that holds the update files and the log: its type, name and mount path.
    /// </summary>
    public class RemoteStorageAccessInfo
    {
        private RemoteStorageDeviceType _deviceType;
        private string _deviceName;
        private string _mountPath;
        private CredentialsInfo _credentials;

        public RemoteStorageAccessInfo()
        {
            // Undefined marks a description whose type nobody has set; DeviceName, MountPath and
            // every credential field start null.
            _deviceType = RemoteStorageDeviceType.Undefined;
            // Created up front, so Credentials is not null unless a caller assigns null.
            _credentials = new CredentialsInfo();
        }

        public RemoteStorageDeviceType DeviceType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; }
        }

        public string MountPath
        {
            get { return _mountPath; }
            set { _mountPath = value; }
        }

        public CredentialsInfo Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }
    }

    /// <summary>
    /// Log-on data for a network medium.
    /// </summary>
    public class CredentialsInfo
    {
        private string _userName;
        private string _password;
        private string _networkDomain;

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public string NetworkDomain
        {
            get { return _networkDomain; }
            set { _networkDomain = value; }
        }
    }
}
