using System;
using System.Xml;

namespace Updater
{
    /// <summary>
    /// XML Logger Information class.
    /// </summary>
    public class XmlLoggerInfo
    {
        /// <summary>
        /// Relative XPath from the document node, so the root element must be updater.
        /// </summary>
        public const string rootTag = "updater/source_storage/logger_information";

        public const string updaterLoggerTag = "updater_logger";
        public const string systemLoggerTag = "system_logger";
        public const string updaterFileNameTag = "file_name";
        public const string updaterAppendLogTag = "append_log";
        public const string updaterVerbosityTag = "verbosity";
        /// <summary>
        /// Same element name as updaterFileNameTag. Updater and system entries are told apart only
        /// by their parent element.
        /// </summary>
        public const string systemFileNameTag = "file_name";
        public const string systemAppendLogTag = "append_log";

        //**********************************************************************
        // content parsed from xml file
        //**********************************************************************

        // UPDATER_Default.Log or User given name.
        private string _updaterLogFileName;
        // True/False (True is Default).
        private string _updaterAppendLog;
        private string _updaterVerbosity;
        // SYSTEM_Default.Log or User given name.
        private string _systemLogFileName;
        // True/False (True is Default).
        private string _systemAppendLog;

        /// <summary>
        /// c'tor: append_log and verbosity start empty, so leaving them out keeps LoggerInfo's
        /// defaults.
        /// </summary>
        public XmlLoggerInfo()
        {
            _updaterAppendLog = "";
            _updaterVerbosity = "";
            _systemAppendLog = "";
        } //c'tor


        /// <summary>
        /// Updater log file name.
        /// </summary>
        public string UpdaterLogFileName
        {
            get
            {
                return _updaterLogFileName;
            }

            set
            {
                _updaterLogFileName = value;
            }
        } //UpdaterLogFileName


        /// <summary>
        /// Updater append log.
        /// </summary>
        public string UpdaterAppendLog
        {
            get
            {
                return _updaterAppendLog;
            }

            set
            {
                _updaterAppendLog = value;
            }
        } //UpdaterAppendLog


        public string UpdaterVerbosity
        {
            get
            {
                return _updaterVerbosity;
            }

            set
            {
                _updaterVerbosity = value;
            }
        }
        /// <summary>
        /// System log file name.
        /// </summary>
        public string SystemLogFileName
        {
            get
            {
                return _systemLogFileName;
            }

            set
            {
                _systemLogFileName = value;
            }
        } //SystemLogFileName


        /// <summary>
        /// System append log file.
        /// </summary>
        public string SystemAppendLog
        {
            get
            {
                return _systemAppendLog;
            }

            set
            {
                _systemAppendLog = value;
            }
        } //SystemAppendLog


        /// <summary>
        /// parse Logger xml node.
        /// </summary>
        /// <param name="xmlDoc"></param>
        public void parseLoggerXml(XmlDocument xmlDoc)
        {
            //"updater/source_storage/logger_information"
            XmlNode rootLoggerNode = xmlDoc.SelectSingleNode(rootTag);

            // no logger information - return without doing anything
            if (rootLoggerNode == null)
                return;

            // Only updater_logger and system_logger children are read. A repeated element
            // overwrites the earlier value, so the last one wins.
            foreach (XmlNode childXmlNode in rootLoggerNode.ChildNodes)
            {
                // parse updater logger information
                if (childXmlNode.Name.Equals(updaterLoggerTag))
                {
                    foreach (XmlNode grandChildNode in childXmlNode.ChildNodes)
                    {
                        if (grandChildNode.Name.Equals(updaterFileNameTag))
                        {
                            _updaterLogFileName = grandChildNode.InnerText;
                        }
                        else if (grandChildNode.Name.Equals(updaterAppendLogTag))
                        {
                            _updaterAppendLog = grandChildNode.InnerText;
                        }
                        else if (grandChildNode.Name.Equals(updaterVerbosityTag))
                        {
                            _updaterVerbosity = grandChildNode.InnerText;
                        }
                    }

                    // done with updater logger information
                    continue;
                }

                // parse system logger information
                if (childXmlNode.Name.Equals(systemLoggerTag))
                {
                    foreach (XmlNode grandChildNode in childXmlNode.ChildNodes)
                    {
                        if (grandChildNode.Name.Equals(systemFileNameTag))
                        {
                            _systemLogFileName = grandChildNode.InnerText;
                        }
                        else if (grandChildNode.Name.Equals(systemAppendLogTag))
                        {
                            _systemAppendLog = grandChildNode.InnerText;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matching ignores case. A missing or unrecognised value leaves the loggerInfo field
        /// unchanged. File names are copied even when null.
        /// </summary>
        public void interpretLoggerXml(LoggerInfo loggerInfo)
        {
            // updater log file name
            loggerInfo.UpdaterLogFileName = _updaterLogFileName;

            // updater append log
            if (_updaterAppendLog.ToLower().Equals("true"))
            {
                loggerInfo.UpdaterAppendLog = true;
            }
            else if (_updaterAppendLog.ToLower().Equals("false"))
            {
                loggerInfo.UpdaterAppendLog = false;
            }

            // Accepted values are none, error, warning, info and debug. Any other text keeps the
            // current verbosity.
            if (_updaterVerbosity.ToLower().Equals("none"))
            {
                loggerInfo.UpdaterVerbosity = LogVerbosity.None;
            }
            else if (_updaterVerbosity.ToLower().Equals("error"))
            {
                loggerInfo.UpdaterVerbosity = LogVerbosity.Error;
            }
            else if (_updaterVerbosity.ToLower().Equals("warning"))
            {
                loggerInfo.UpdaterVerbosity = LogVerbosity.Warning;
            }
            else if (_updaterVerbosity.ToLower().Equals("info"))
            {
                loggerInfo.UpdaterVerbosity = LogVerbosity.Info;
            }
            else if (_updaterVerbosity.ToLower().Equals("debug"))
            {
                loggerInfo.UpdaterVerbosity = LogVerbosity.Debug;
            }


            // system log file name
            loggerInfo.SystemLogFileName = _systemLogFileName;

            // system append log
            if (_systemAppendLog.ToLower().Equals("true"))
            {
                loggerInfo.SystemAppendLog = true;
            }
            else if (_systemAppendLog.ToLower().Equals("false"))
            {
                loggerInfo.SystemAppendLog = false;
            }
        }


    } //XmlLoggerInfo
} //Updater
