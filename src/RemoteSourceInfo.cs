namespace Updater
{
    /// <summary>
    /// A source file named by the script, relative to the mounted source medium.
    /// </summary>
    public class RemoteSourceInfo
    {
        private string _fileName;
        private RemoteSourceFileFormat _fileFormat;
        private RemoteSourceFileSignature _fileSignature;
        private bool _valid;

        public RemoteSourceInfo()
        {
            _fileFormat = RemoteSourceFileFormat.Raw;
            _fileSignature = RemoteSourceFileSignature.None;
            _valid = false;
        }

        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public RemoteSourceFileFormat FileFormat
        {
            get { return _fileFormat; }
            set { _fileFormat = value; }
        }

        public RemoteSourceFileSignature FileSignature
        {
            get { return _fileSignature; }
            set { _fileSignature = value; }
        }

        public bool Valid
        {
            get { return _valid; }
            set { _valid = value; }
        }

        /// <summary>
        /// Full path of the file on the mounted medium.
        /// </summary>
        public string ResolveSourceFileName()
        {
            return RemoteStorageAccess.Instance.getFullFilePath(_fileName);
        }

        /// <summary>
        /// Size in bytes of the file on the mounted medium; a missing file throws.
        /// </summary>
        public long ResolveSourceFileSize()
        {
            return RemoteStorageAccess.Instance.getFileSize(_fileName);
        }
    }
}
