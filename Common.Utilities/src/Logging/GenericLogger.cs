using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Common.Utilities.Settings;

namespace Common.Utilities.Logging
{
    /// <summary>
    /// Log file per application (and library) under %ProgramData%\&lt;application&gt;\Logs, started
    /// anew as the wrap frequency names a new file. Each line passes the level filter and has its
    /// sensitive fields masked; it also goes to the debug XL2 log when one is set, and its message
    /// becomes the ClientResponse.
    /// </summary>
    [ComVisible(false)]
    internal class GenericLogger : IGenericLogger, IDisposable
    {
        /// <summary>
        /// Fields masked in both the XML form "&lt;Field&gt;value&lt;/Field&gt;" and the parameter form
        /// "/FIELD:value", by name and case-insensitively. AuthKey also covers the numbered AuthKey1..n.
        /// </summary>
        private static readonly string[] MaskFields =
        {
            @"AuthKey\d*", "XWebAuthKey", "AcctNum", "Account", "Track", "ExpDate", "ExpMonth", "ExpYear",
            "CardCode", "PinDataBlock", "EMVTransactionPINData", "Alias", "DeviceEncryptedData", "EncryptedData",
            "XWebRsaEncryptedData", "AcctEnrollmentKey", "GPMerchantID", "OfflineVoiceAuthNumber", "UserID",
            "Password", "NewPassword", "SecurePassword", "NewSecurityAnswer", "NewSecurityQuestionID",
            "ApplicationName", "ApplicationVersion", "ApplicationPassword"
        };

        private static readonly Regex XmlFieldPattern = new Regex(
            @"(<(" + string.Join("|", MaskFields) + @")>)(.*?)(</\2>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// The value runs to the first CR, LF or space.
        /// </summary>
        private static readonly Regex ParameterFieldPattern = new Regex(
            @"(/(?:" + string.Join("|", MaskFields) + @"):)([^\r\n ]*)", RegexOptions.IgnoreCase);

        private readonly object _lockToken = new object();

        private string _clientResponse = string.Empty;

        private LoggingLevel _currentLevel;

        private StreamWriter _sw;

        private string _logFile;

        private int _openCount;

        private StreamWriter _debugXl2Sw;

        private string _debugXl2LogPath;

        private bool _silent;

        /// <summary>
        /// The masked message last logged through the level filter, silent errors aside: what a
        /// client is answered with when its request ends in an error or status.
        /// </summary>
        public string ClientResponse
        {
            get { return _clientResponse; }
        }

        public LoggingLevel CurrentLevel
        {
            set
            {
                // Only values from Error to DebugDetail inclusive are accepted. Anything else is
                // logged as a warning and the current level is kept.
                if (value >= LoggingLevel.Error && value <= LoggingLevel.DebugDetail)
                    _currentLevel = value;
                else
                    LogWarning("Failed to set log level to " + value);
            }

            get { return _currentLevel; }
        }

        protected int CurrentThreadId
        {
            get { return Thread.CurrentThread.ManagedThreadId; }
        }

        #region Standard Logging calls

        public virtual bool LogFileExists(string application, string library, LogWrapFrequency frequency)
        {
            return File.Exists(GetLogFilePath(application, library, frequency));
        }

        /// <summary>
        /// Without a frequency the application keeps one file.
        /// </summary>
        public virtual void Open(string application, LogWrapFrequency frequency = LogWrapFrequency.Never)
        {
            Open(application, application, frequency);
        }

        /// <summary>
        /// Opens are counted and matched by Close. An open on the file already in use only counts;
        /// an open that names another file (another library, or the next day's name) moves the
        /// writer to that file.
        /// </summary>
        public virtual void Open(string application, string library, LogWrapFrequency frequency)
        {
            string logFile = GetLogFilePath(application, library, frequency);

            lock (_lockToken)
            {
                _openCount++;

                if (_debugXl2Sw == null && !string.IsNullOrEmpty(_debugXl2LogPath))
                {
                    OpenDebugXl2Log();
                }

                if (_sw != null && logFile == _logFile)
                {
                    return;
                }

                CloseWriters(false);

                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(logFile));

                    // A file left from an earlier period of the same name (last week's weekday, last
                    // year's month) is overwritten; one written in the current period is appended to.
                    bool append = File.Exists(logFile) && File.GetLastWriteTime(logFile) >= GetPeriodStart(frequency);

                    // Open failures are swallowed and _sw stays null. Every later Log call then
                    // returns false instead of throwing.
                    _sw = new StreamWriter(logFile, append) { AutoFlush = true };
                    _logFile = logFile;

                    if (!append)
                    {
                        _sw.WriteLine("Time Stamp :: Level :: Event");
                    }
                }
                catch (Exception)
                {
                    _sw = null;
                    _logFile = null;
                }
            }
        }

        /// <summary>
        /// The debug log is named from the given path with the user and date added:
        /// C:\logs\xl.txt becomes C:\logs\xl_&lt;user&gt;_yyyy-MM-dd.log, appended to.
        /// </summary>
        public void OpenDebugXl2Log()
        {
            lock (_lockToken)
            {
                CloseWriters(true);

                if (string.IsNullOrEmpty(_debugXl2LogPath))
                {
                    return;
                }

                try
                {
                    string fileName = Path.GetFileNameWithoutExtension(_debugXl2LogPath) + "_" + Environment.UserName + "_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
                    _debugXl2Sw = new StreamWriter(Path.Combine(Path.GetDirectoryName(_debugXl2LogPath), fileName), true) { AutoFlush = true };
                }
                catch (Exception)
                {
                    _debugXl2Sw = null;
                }
            }
        }

        /// <summary>
        /// An empty path stops the debug log; a new path takes effect at the next Open.
        /// </summary>
        public void SetDebugXl2LogPath(string debugXl2LogPath)
        {
            lock (_lockToken)
            {
                if (debugXl2LogPath == _debugXl2LogPath)
                {
                    return;
                }

                _debugXl2LogPath = debugXl2LogPath;
                CloseWriters(true);
            }
        }

        /// <summary>
        /// Non-critical exceptions are warnings; critical ones are errors, with the stack trace only
        /// in secure debug mode.
        /// </summary>
        public bool LogException(Exception ex, bool critical = false)
        {
            if (!critical)
            {
                return LogWarning(ex.Message);
            }

            if (Mode.isDebugSecure)
            {
                return LogError(ex.Message) && LogError(ex.StackTrace);
            }

            return LogError(ex.Message);
        }

        public virtual bool LogError(string message)
        {
            return Log(message, LoggingLevel.Error);
        }

        /// <summary>
        /// Written to the log like any error, but left out of ClientResponse.
        /// </summary>
        public void LogSilentError(string message)
        {
            lock (_lockToken)
            {
                _silent = true;
                try
                {
                    Log(message, LoggingLevel.Error);
                }
                finally
                {
                    _silent = false;
                }
            }
        }

        public bool LogWarning(string warning)
        {
            return Log(warning, LoggingLevel.Warning);
        }

        public bool LogStatus(string statusMessage)
        {
            return Log(statusMessage, LoggingLevel.Status);
        }

        public bool LogMessage(string message)
        {
            return Log(message, LoggingLevel.Message);
        }

        public bool LogDebug(string debugInfo)
        {
            return Log(debugInfo, LoggingLevel.Debug);
        }

        public bool LogDebugDetail(string debugInfo)
        {
            return Log(debugInfo, LoggingLevel.DebugDetail);
        }

        /// <summary>
        /// Without a level the blank line is written whenever the log lets anything through.
        /// </summary>
        public virtual bool AddLineBreak(LoggingLevel messageLevel = LoggingLevel.Error)
        {
            lock (_lockToken)
            {
                if (_sw == null || messageLevel > CurrentLevel)
                {
                    return false;
                }

                try
                {
                    _sw.WriteLine();
                    _debugXl2Sw?.WriteLine();
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }

        #endregion Standard Logging calls

        #region Protected Methods

        /// <summary>
        /// A message is written only when its level is no higher than CurrentLevel (lower enum values
        /// are more severe), after MaskSensitiveData. The result tells whether it reached the log file.
        /// </summary>
        protected virtual bool Log(string message, LoggingLevel messageLevel)
        {
            if (messageLevel > CurrentLevel)
            {
                return false;
            }

            message = MaskSensitiveData(message ?? string.Empty);

            // The time uses a 12-hour clock and the level name is padded to 8 characters so the
            // columns line up.
            string line = DateTime.Now.ToString("hh:mm:ss.fff tt") + " :: " + messageLevel.ToString().PadRight(8) + " :: " + message;

            lock (_lockToken)
            {
                if (!_silent)
                {
                    _clientResponse = message;
                }

                try
                {
                    _debugXl2Sw?.WriteLine(line);

                    if (_sw == null)
                    {
                        return false;
                    }

                    _sw.WriteLine(line);
                }
                catch (Exception)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Replaces every character of a sensitive field's value with 'X', keeping the length, in the
        /// XML form "&lt;AcctNum&gt;4111111111111111&lt;/AcctNum&gt;" and in the parameter form
        /// "/ACCOUNT:4111111111111111". Every occurrence is masked.
        /// </summary>
        protected virtual string MaskSensitiveData(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }

            message = XmlFieldPattern.Replace(message, m => m.Groups[1].Value + new string('X', m.Groups[3].Length) + m.Groups[4].Value);
            return ParameterFieldPattern.Replace(message, m => m.Groups[1].Value + new string('X', m.Groups[2].Length));
        }

        #endregion Protected Methods

        #region Private Methods

        private static string GetLogFilePath(string application, string library, LogWrapFrequency frequency)
        {
            string directoryName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), application, "Logs");
            return Path.Combine(directoryName, GetLogFileName(library, frequency));
        }

        /// <summary>
        /// Daily names use the weekday and monthly names the month abbreviation, so they come round
        /// again a week or a year later; weekly names carry the date of the week's Sunday. Each
        /// process start gets its own EveryStartup name.
        /// </summary>
        private static string GetLogFileName(string library, LogWrapFrequency frequency)
        {
            switch (frequency)
            {
                case LogWrapFrequency.Daily:
                    return library + "_" + Environment.UserName + "_" + DateTime.Now.DayOfWeek + ".log";
                case LogWrapFrequency.Weekly:
                    return library + "_w_" + Environment.UserName + "_" + GetPeriodStart(frequency).ToString("MMddyy") + ".log";
                case LogWrapFrequency.Monthly:
                    return library + "_m_" + Environment.UserName + "_" + DateTime.Now.ToString("MMM") + ".log";
                case LogWrapFrequency.EveryStartup:
                    return library + "_" + Environment.UserName + "_" + Process.GetCurrentProcess().StartTime.ToString("yyyyMMdd_HHmmss") + ".log";
                default:
                    return library + "_" + Environment.UserName + ".log";
            }
        }

        /// <summary>
        /// The start of the period a file of this frequency covers; files that never wrap have none.
        /// </summary>
        internal static DateTime GetPeriodStart(LogWrapFrequency frequency)
        {
            switch (frequency)
            {
                case LogWrapFrequency.Daily:
                    return DateTime.Today;
                case LogWrapFrequency.Weekly:
                    return DateTime.Today.AddDays(-1 * (int)DateTime.Today.DayOfWeek);
                case LogWrapFrequency.Monthly:
                    return new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                default:
                    return DateTime.MinValue;
            }
        }

        private void CloseWriters(bool debugXl2Log)
        {
            StreamWriter writer = debugXl2Log ? _debugXl2Sw : _sw;

            try
            {
                writer?.Dispose();
            }
            catch (Exception)
            {
            }

            if (debugXl2Log)
                _debugXl2Sw = null;
            else
            {
                _sw = null;
                _logFile = null;
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Files close only when the last matching Close arrives.
        /// </summary>
        public virtual void Close()
        {
            lock (_lockToken)
            {
                // do not wipe away an already-open logger
                if (_openCount <= 0 || --_openCount > 0)
                {
                    return;
                }

                CloseWriters(false);
                CloseWriters(true);
            }
        }

        /// <summary>
        /// This does not close the files. Close must be called to release them.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
