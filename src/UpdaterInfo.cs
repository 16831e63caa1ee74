/*
 * Collects what one update script describes into a single shared object. The parser fills the
 * parts in place and the backend then reads them, so each part is created in the constructor
 * rather than left null; the setters swap a whole part.
 */
namespace Updater
{
    /// <summary>
    /// Everything the script says: logger settings, target layout, source medium and actions.
    /// </summary>
    public class UpdaterInfo
    {
        /// <summary>
        /// Built during type initialization; the backend parses into and reads from this instance.
        /// </summary>
        private static UpdaterInfo _instance = new UpdaterInfo();

        private LoggerInfo _logger;
        private LocalStorageInfo _localStorage;
        private RemoteStorageAccessInfo _remoteAccess;
        private CommandInfoContainer _commands;

        public UpdaterInfo()
        {
            _logger = new LoggerInfo();
            _localStorage = new LocalStorageInfo();
            _remoteAccess = new RemoteStorageAccessInfo();
            _commands = new CommandInfoContainer();
        }

        public static UpdaterInfo Instance
        {
            get { return _instance; }
        }

        public LoggerInfo Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        public LocalStorageInfo LocalStorage
        {
            get { return _localStorage; }
            set { _localStorage = value; }
        }

        public RemoteStorageAccessInfo RemoteAccess
        {
            get { return _remoteAccess; }
            set { _remoteAccess = value; }
        }

        public CommandInfoContainer Commands
        {
            get { return _commands; }
            set { _commands = value; }
        }
    }
}
