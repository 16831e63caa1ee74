/*
 * Plain settings holder for two logs, the updater's and the system's, each with a file name and an
 * append switch, plus a verbosity for the updater log only. Defaults are no file name, append off
 * and Debug verbosity; nothing here validates or opens files.
 */
namespace Updater
{
    public class LoggerInfo
    {
        private string _updaterLogFileName = null;
        private bool _updaterAppendLog = false;
        private LogVerbosity _updaterVerbosity = LogVerbosity.Debug;

        private string _systemLogFileName = null;
        private bool _systemAppendLog = false;

        public LoggerInfo() {}

        public string UpdaterLogFileName
        {
            get { return _updaterLogFileName; }
            set { _updaterLogFileName = value; }
        }

        public bool UpdaterAppendLog
        {
            get { return _updaterAppendLog; }
            set { _updaterAppendLog = value; }
        }

        public LogVerbosity UpdaterVerbosity
        {
            get { return _updaterVerbosity; }
            set { _updaterVerbosity = value; }
        }

        public string SystemLogFileName
        {
            get { return _systemLogFileName; }
            set { _systemLogFileName = value; }
        }

        public bool SystemAppendLog
        {
            get { return _systemAppendLog; }
            set { _systemAppendLog = value; }
        }
    }
}
