/*
 * Holds the four parts of an updater script: logger, local storage, remote storage access and
 * commands. parseScriptXml has each part read the same XmlDocument. interpretScriptXml then has
 * three of those parts write into an UpdaterInfo. Calling interpretScriptXml before parsing passes
 * on only what the freshly constructed parts contain.
 */
using System.Xml;
using Updater.Device;

namespace Updater
{
    public class XmlScriptInfo
    {
        //NOTE: These Xml subtags might seem redundant, but this is intentional to improve readability.

        /// <summary>
        /// Logger Settings
        /// </summary>
        private XmlLoggerInfo _logger;

        /// <summary>
        /// Local Device Configurations
        /// </summary>
        private XmlLocalStorageInfo _localStorageInfo;

        /// <summary>
        /// Remote Storage Access Settings
        /// </summary>
        private XmlRemoteStorageAccessInfo _remoteAccess;

        /// <summary>
        /// Commands
        /// </summary>
        private XmlCommandInfoContainer _commands;

        /// <summary>
        /// Every part is created here, so both parse and interpret calls work right after
        /// construction. A setter that assigns null makes the next call throw
        /// NullReferenceException.
        /// </summary>
        public XmlScriptInfo()
        {
            _logger = new XmlLoggerInfo();
            _localStorageInfo = new XmlLocalStorageInfo();
            _remoteAccess = new XmlRemoteStorageAccessInfo();
            _commands = new XmlCommandInfoContainer();
        }

        public XmlRemoteStorageAccessInfo RemoteAccess
        {
            get { return _remoteAccess; }
            set { _remoteAccess = value; }
        }

        public XmlLocalStorageInfo LocalStorage
        {
            get { return _localStorageInfo; }
            set { _localStorageInfo = value; }
        }

        public XmlLoggerInfo Logger
        {
            get { return _logger; }
            set { _logger = value; }
        }

        public XmlCommandInfoContainer Commands
        {
            get { return _commands; }
            set { _commands = value; }
        }

        /// <summary>
        /// Each part gets the whole document and finds its own section. Commands are parsed before
        /// remote access.
        /// </summary>
        public void parseScriptXml(XmlDocument xmlDoc)
        {
            _logger.parseLoggerXml(xmlDoc);
            _localStorageInfo.parseLocalStorageXml(xmlDoc);
            _commands.parseCommandsXml(xmlDoc);
            _remoteAccess.parseRemoteStorageAccessXml(xmlDoc);
        }

        /// <summary>
        /// The Commands part is not interpreted here, only logger, local storage and remote access.
        /// </summary>
        public void interpretScriptXml(UpdaterInfo info)
        {
            _logger.interpretLoggerXml(info.Logger);
            _localStorageInfo.interpretLocalStorageXmlInfo(info.LocalStorage);
            _remoteAccess.interpretRemoteStorageAccessXml(info.RemoteAccess);
        }
    }
}
