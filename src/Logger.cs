/*
 * Process-wide logger that writes each message to a log file and flushes after every call; the
 * overloads without an exception also echo the message to the console. Until Setup receives a
 * usable file name, the logger runs unconfigured: every message is kept, in error.txt, which is
 * created fresh on first use. Setup roots the names at the remote mount path, closes the current
 * file and opens the user log by appending or truncating. After that, only messages within the
 * configured verbosity are kept. checkLogger opens the writer lazily and Stop resets it to null,
 * so the next message reopens whichever file the current mode names.
 */
using System;
using System.IO;

namespace Updater
{
        public class Logger
        {
                /// <summary>
                /// Created by the static initializer; Instance always returns this same object.
                /// </summary>
                static private Logger _instance = new Logger();
                public const string initFileName = "error.txt";
                public const string newLine = "\r\n";
                public Logger()
                {
                        _valid = false;
                }
                static public Logger Instance
                {
                        get
                        {
                                return _instance;
                        }
                }
                private LoggerInfo _info;
                /// <summary>
                /// Set by Setup or the Valid setter. It decides both the filter in Log and which
                /// file checkLogger opens.
                /// </summary>
                private bool _valid;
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
                public Updater.LoggerInfo LoggerInformation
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
                /// Null until the first write or Setup, and null again after Stop.
                /// </summary>
                private StreamWriter _loggerStreamWriter;
                /// <summary>
                /// Always true, so every Log call ends with a flush.
                /// </summary>
                private bool isFlushNeeded()
                {
                        return true;
                }
                /// <summary>
                /// Opens a writer only when none is open, so a change of mode takes effect only
                /// after Stop has closed the current one.
                /// </summary>
                private void checkLogger()
                {
                        if (_loggerStreamWriter == null)
                        {
                                if (this.Valid == true)
                                {
                                        startUserLogger();
                                }
                                else
                                {
                                        startInitLogger();
                                }
                        }
                }
                /// <summary>
                /// CreateText truncates, so each reopening of error.txt, for example after Stop
                /// while unconfigured, starts the file empty.
                /// </summary>
                private void startInitLogger()
                {
                        if (_loggerStreamWriter == null)
                        {
                                _loggerStreamWriter = System.IO.File.CreateText(initFileName);
                        }
                }
                /// <summary>
                /// Does nothing unless Valid is true. With UpdaterAppendLog set, earlier content of
                /// the user log is kept; otherwise the file is truncated.
                /// </summary>
                private void startUserLogger()
                {
                        if (_valid == true)
                        {
                                if (_info.UpdaterAppendLog == true)
                                {
                                        _loggerStreamWriter = System.IO.File.AppendText(_info.UpdaterLogFileName);
                                }
                                else
                                {
                                        _loggerStreamWriter = System.IO.File.CreateText(_info.UpdaterLogFileName);
                                }
                        }
                }
                private void copyInitLogInfo()
                {
                }

                #region Public_Methods
                /// <summary>
                /// Unconfigured, every level passes. Configured, a level passes when it is at or
                /// below UpdaterVerbosity in LogVerbosity's ordering. Valid is tested first, so
                /// _info is never read while unconfigured.
                /// </summary>
                public void Log(Updater.LogVerbosity verbosity, string message)
                {
                        if ((this.Valid == true && verbosity <= _info.UpdaterVerbosity) || this.Valid == false)
                        {
                                checkLogger();
                                _loggerStreamWriter.WriteLine(message);
                                Console.WriteLine(message);
                        }
                        // Flushes even when the message was filtered out; Flush skips a writer
                        // that is not open.
                        if (isFlushNeeded() == true)
                        {
                                Flush();
                        }
                }
                /// <summary>
                /// Uses the same filter as the two-argument overload but writes only to the file.
                /// It writes the message line if non-empty, then the exception's message and stack
                /// trace.
                /// </summary>
                public void Log(Updater.LogVerbosity verbosity, string message, Exception ex)
                {
                        if ((this.Valid == true && verbosity <= _info.UpdaterVerbosity) || this.Valid == false)
                        {
                                checkLogger();

                                if (message != null && message.Length > 0)
                                {
                                        _loggerStreamWriter.WriteLine(message);
                                }
                                _loggerStreamWriter.WriteLine("Exception: " + ex.Message);
                                _loggerStreamWriter.WriteLine("StackTrace: " + ex.StackTrace);
                        }
                        if (isFlushNeeded() == true)
                        {
                                Flush();
                        }
                }
                /// <summary>
                /// Each level helper below forwards to Log with its own LogVerbosity value.
                /// </summary>
                public void Info(string message)
                {
                        this.Log(LogVerbosity.Info, message);
                }
                public void Info(string message, Exception ex)
                {
                        this.Log(LogVerbosity.Info, message, ex);
                }
                public void Debug(string message)
                {
                        this.Log(LogVerbosity.Debug, message);
                }
                public void Debug(string message, Exception ex)
                {
                        this.Log(LogVerbosity.Debug, message, ex);
                }
                public void Error(string message)
                {
                        this.Log(LogVerbosity.Error, message);
                }
                public void Error(string message, Exception ex)
                {
                        this.Log(LogVerbosity.Error, message, ex);
                }
                public void Warn(string message)
                {
                        this.Log(LogVerbosity.Warning, message);
                }
                public void Warn(string message, Exception ex)
                {
                        this.Log(LogVerbosity.Warning, message, ex);
                }
                /// <summary>
                /// A script that names a user log gets it on the mount path; without one, logging
                /// stays in error.txt.
                /// </summary>
                public void Setup(Updater.LoggerInfo loggerInfo, Updater.RemoteStorageAccessInfo remoteAccess)
                {
                        // A null loggerInfo, or one with no file name, leaves the logger
                        // unconfigured without closing the open writer, so messages keep going to
                        // whichever file is already open.
                        _info = loggerInfo;
                        if (this._info != null && this._info.UpdaterLogFileName != null && this._info.UpdaterLogFileName.Length > 0)
                        {
                                // Both names are rooted at the mount path with the platform's
                                // separator. The system log name is prefixed as well, though this
                                // class never opens it.
                                this._info.UpdaterLogFileName = remoteAccess.MountPath + Path.DirectorySeparatorChar + this._info.UpdaterLogFileName;
                                this._info.SystemLogFileName = remoteAccess.MountPath + Path.DirectorySeparatorChar + this._info.SystemLogFileName;
                                this._valid = true;
                                // Stop must come first. startUserLogger assigns a new writer
                                // without closing the old one, and checkLogger would not replace a
                                // writer that is still open.
                                Stop();
                                copyInitLogInfo();
                                startUserLogger();
                        }
                        else
                        {
                                _valid = false;
                        }
                }
                public void Flush()
                {
                        if (_loggerStreamWriter != null)
                        {
                                _loggerStreamWriter.Flush();
                        }
                }
                /// <summary>
                /// Clearing the field lets the next Log open a file again through checkLogger.
                /// </summary>
                public void Stop()
                {
                        if (_loggerStreamWriter != null)
                        {
                                _loggerStreamWriter.Close();
                                _loggerStreamWriter = null;
                        }
                }
                public void DumpSystemInfo()
                {
                }
                #endregion

        }
}
