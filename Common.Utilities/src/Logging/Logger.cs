/*
 * Provides two file loggers. SimpleLogger writes timestamped, level-filtered lines to a per-user
 * file under the common application data folder, naming the file after the wrap period. It counts
 * Open calls so that only the Close that brings the count back to zero releases the writer.
 * PerformanceLogger is a lazily created singleton that reads an enable flag from user settings.
 * For each message it opens a GenericLogger, writes one Status line prefixed with the managed
 * thread id, and closes the logger again, all under a static lock.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Common.Utilities.Settings;

namespace Common.Utilities.Logging
{
    #region Simple Logger

    /// <summary>
    /// Open and Close must be paired. While the count is above zero and a writer exists, a further
    /// Open reuses that writer even if it names a different file.
    /// </summary>
    [ComVisible(false)]
    internal class SimpleLogger : IDisposable
    {
        private LoggingLevel _currentLevel;

        private StreamWriter _sw;

        /// <summary>
        /// Raised by every Open, including one whose writer creation fails, and lowered by Close,
        /// never below zero.
        /// </summary>
        private int _openCount;

        public LoggingLevel CurrentLevel
        {
            set
            {
                // A value outside Error..DebugDetail leaves the level unchanged and produces a
                // warning. That warning is written only if a file is open and Warning passes the
                // current level.
                if (value >= LoggingLevel.Error && value <= LoggingLevel.DebugDetail)
                    _currentLevel = value;
                else
                    LogWarning("Failed to set log level to " + value);
            }

            get { return _currentLevel; }
        }

        #region Standard Logging calls

        /// <summary>
        /// Builds the same path Open would build at this moment, so a Daily check made on another
        /// weekday looks at a different file.
        /// </summary>
        public virtual bool LogFileExists(string application, string library, LogWrapFrequency frequency)
        {
            string directoryName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), application, "Logs");
            string fileName = GetLogFileName(library, frequency);
            return File.Exists((Path.Combine(directoryName, fileName)));
        }

        public virtual void Open(string application, LogWrapFrequency frequency)
        {
            Open(application, application, frequency);
        }

        public virtual void Open(string application, string library, LogWrapFrequency frequency)
        {
            // For example, application "App", library "Ioc" and Daily on a Monday give
            // CommonApplicationData\App\Logs\Ioc_{user}_Monday.log.
            string directoryName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), application, "Logs");
            string fileName = GetLogFileName(library, frequency);
            string logFile = Path.Combine(directoryName, fileName);
            bool append;

            // Use only one instance of the logger per process. This prevents attempts by
            // multiple threads in a client application to open the same file.
            if (_openCount++ > 0 && _sw != null)
            {
                return;
            }

            // Reached on the first open, or when an earlier writer creation failed and left _sw
            // null. The count has already been raised in either case.
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            //Determine if created today
            if (File.Exists(logFile))
            {
                // A file that was not created in the current wrap period is overwritten, not
                // appended. Its creation time is reset so that later opens in the same period append to it.
                if (IsCurrentPeriod(File.GetCreationTime(logFile).Date, frequency))
                    append = true;
                else
                {
                    // Overwriting the stale file and resetting its creation time lets a file name
                    // that repeats, such as a weekday name, start fresh instead of growing across
                    // periods.
                    append = false;
                    File.SetCreationTime(logFile, DateTime.Now);
                }
            }
            else
                append = false;

            try
            {
                // A failure to create the writer is swallowed and leaves _sw null. Every Log call
                // then returns false until a later Open succeeds.
                _sw = new StreamWriter(logFile, append) { AutoFlush = true };
            }
            catch (Exception)
            {
            }

            // If we're appending data, do not add a header 
            if (!append && _sw != null)
            {
                // The header is written only to a new or overwritten file, so an appended file
                // keeps a single header.
                _sw.WriteLine("Time Stamp :: Level :: Event");
            }
        }

        /// <summary>
        /// EveryStartup never counts as current, so an existing file is overwritten whenever Open
        /// actually creates a writer.
        /// </summary>
        private static bool IsCurrentPeriod(DateTime created, LogWrapFrequency frequency)
        {
            // The periods are GenericLogger's; EveryStartup begins a new file at each start.
            return frequency != LogWrapFrequency.EveryStartup && created >= GenericLogger.GetPeriodStart(frequency);
        }

        /// <summary>
        /// Daily gives library_user_DayOfWeek.log, and Monthly gives library_m_user_ plus the month
        /// abbreviation in the current culture. Weekly gives library_w_user_ plus the MMddyy date
        /// of that week's Sunday. Any other frequency, including EveryStartup, gives
        /// library_user.log.
        /// </summary>
        private static string GetLogFileName(string library, LogWrapFrequency frequency)
        {
            string fileName;
            switch (frequency)
            {
                case LogWrapFrequency.Daily:
                    fileName = library + "_" + Environment.UserName + "_" + DateTime.Now.DayOfWeek + ".log";
                    break;
                case LogWrapFrequency.Monthly:
                    fileName = library + "_m_" + Environment.UserName + "_" + DateTime.Now.ToString("MMM") + ".log";
                    break;
                case LogWrapFrequency.Weekly:
                    {
                        DateTime sunday = DateTime.Now;
                        // DayOfWeek is 0 for Sunday, so a Wednesday steps back three days and a
                        // Sunday stays on itself.
                        sunday = sunday.AddDays(-1 * (int)sunday.DayOfWeek);
                        fileName = library + "_w_" + Environment.UserName + "_" + sunday.ToString("MMddyy") + ".log";
                        break;
                    }
                default:
                    fileName = library + "_" + Environment.UserName + ".log";
                    break;
            }
            return fileName;
        }

        /// <summary>
        /// A non-critical exception logs only its message, as a warning. A critical one logs the
        /// message as an error, plus the stack trace in secure debug mode; because of &amp;&amp;,
        /// the trace is skipped when the message write fails.
        /// </summary>
        public bool LogException(Exception ex, bool critical)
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
        /// Uses the same open and level checks as Log, and returns false when either check blocks
        /// the write or the write throws.
        /// </summary>
        public virtual bool AddLineBreak(LoggingLevel messageLevel)
        {
            if (_sw == null)
            {
                return false;
            }

            if (messageLevel > CurrentLevel)
            {
                return false;
            }

            try
            {
                _sw.WriteLine();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion Standard Logging calls

        #region Private Methods

        /// <summary>
        /// Returns true only when a line was written. A null message becomes empty, and a level
        /// ranked above CurrentLevel is dropped.
        /// </summary>
        protected virtual bool Log(string message, LoggingLevel messageLevel)
        {
            if (_sw == null)
            {
                return false;
            }

            if (message == null)
            {
                message = string.Empty;
            }

            if (messageLevel > CurrentLevel)
            {
                return false;
            }

            try
            {
                // A line looks like "02:15:07.123 PM :: Error    :: text". The level name is
                // padded to eight characters, and the AM/PM designator follows the current
                // culture.
                _sw.WriteLine(DateTime.Now.ToString("hh:mm:ss.fff tt") + " :: " + messageLevel.ToString().PadRight(8) + " :: " + message);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calls beyond the number of Opens do nothing. Only the call that brings the count to zero
        /// flushes and releases the writer, and errors while closing are swallowed.
        /// </summary>
        public virtual void Close()
        {
            // do not wipe away an already-open logger
            if (_openCount <= 0)
            { return; }
            _openCount--;

            if (_openCount > 0)
            { return; }
            // if we only had one opener, close the file

            if (_sw != null)
            {
                try
                {
                    _sw.Flush();
                    _sw.Close();
                    _sw.Dispose();
                }
                catch (Exception)
                {

                }

                _sw = null;
            }
        }

        #endregion

        /// <summary>
        /// Only suppresses finalization. It does not release the writer, so Close is still needed.
        /// </summary>
        public virtual void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

    #endregion Simple Logger

    #region Performance Logger
    /// <summary>
    /// This class is used to log performance statistics for all applications.
    /// </summary>
    internal class PerformanceLogger
    {
        /// <summary>
        /// Built on the first read of Logger and returned on later reads.
        /// </summary>
        private static PerformanceLogger _instance;
        /// <summary>
        /// Being static, it is overwritten by each constructor with that instance's settings
        /// reading, which then affects every instance.
        /// </summary>
        private static bool _performanceLogEnabled; // this is not read-only since auto-unit tests might need to force this back to a specific state
        private readonly Settings.ISettings _settings;
        private readonly GenericLogger _logger;

        private static readonly object LockToken = new object();

        #region Private Constructor(s)

        /// <summary>
        /// This class is used for unit tests and provides an opportunity to inject and test this class.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="logger"></param>
        public PerformanceLogger(Settings.ISettings settings, GenericLogger logger)
        {
            _logger = logger;
            _settings = settings;
            // The flag is read once here, so a later settings change takes effect only when
            // another instance is constructed.
            _performanceLogEnabled = CheckPerformanceLogEnabled();
        }

        /// <summary>
        /// Opens the shared GenericLogger for a Daily file with the PerformanceLog prefix under the
        /// application's folder, then sets its level to Debug. Callers pair it with Close while
        /// holding LockToken.
        /// </summary>
        private void Open()
        {
            _logger.Open(Utilities.AppUtilities.GetAppName(Utilities.SupportedApps.XpressLink2), FileNamePrefix, LogWrapFrequency.Daily);
            _logger.CurrentLevel = LoggingLevel.Debug;
        }

        #endregion Private Constructor(s)

        #region Public Properties

        /// <summary>
        /// Returns the singleton instance of the performance logger.
        /// </summary>
        public static PerformanceLogger Logger
        {
            get
            {
                // If we've already created the isntance, return it.
                if (_instance != null)
                {
                    return _instance;
                }

                _instance = new PerformanceLogger(Settings.SettingsAccess.Settings, new GenericLogger());

                return _instance;
            }
        }

        #endregion Public Properties

        #region Public Functions

        // This method logs a timing tag with the current thread id.
        public void LogTimeStamp(TimingTags tag)
        {
            // make sure this log is enabled
            if (!_performanceLogEnabled)
                return;

            // The lock keeps the open-write-close sequence on the shared logger from interleaving
            // between threads.
            lock (LockToken)
            {
                Open();
                _logger.LogStatus(GetLogMessage(tag));
                _logger.Close();
            }
        }

        /// <summary>
        /// Log anything.
        /// </summary>
        /// <param name="message"></param>
        public void LogMessage(string message)
        {
            // make sure this log is enabled, otherwise just no-op
            if (!_performanceLogEnabled)
                return;

            lock (LockToken)
            {
                Open();
                _logger.LogStatus(GetLogMessage(message));
                _logger.Close();
            }
        }

        /// <summary>
        /// Writes two separate lines, each under its own lock, so lines from other threads may fall
        /// between them.
        /// </summary>
        public void LogApplicationStart(string application)
        {
            LogMessage("HostApplicationStart");
            LogMessage("HostApplicationType " + application);
        }

        public void LogApplicationComplete(string application)
        {
            LogMessage("HostApplicationComplete");
            LogMessage("HostApplicationType " + application);
        }

        #endregion Public Functions

        #region Private Methods

        /// <summary>
        /// Check the registry to de-include the log
        /// "Log" key for PinPad Device
        /// ( Non Existent or "0" == inactive, anything else == active)
        /// </summary>
        /// <returns></returns>
        private bool CheckPerformanceLogEnabled()
        {
            return (Utilities.StringUtilities.StrToBool(_settings.Read(TheSettingsPath, LogSettingScope)));
        }
        #endregion Private Methods
        #region Private Methods - Static
        private const string TheSettingsPath = @"SOFTWARE\PIN Pad Device\PerformanceLog";
        private const string FileNamePrefix = "PerformanceLog";
        private const string TheThreadIdDelimiter = " :: ";
        private const int TheThreadIdWidth = 2;
        private const Settings.SettingScope LogSettingScope = Settings.SettingScope.User;

        private static string GetLogMessage(TimingTags tag)
        {
            // Managed thread 7 with a given tag produces " 7 :: " followed by the tag name. Ids of
            // three or more digits are kept whole; the padding only fills up to two characters.
            return string.Empty + Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadLeft(TheThreadIdWidth) + TheThreadIdDelimiter + tag;
        }

        private static string GetLogMessage(string message)
        {
            return string.Empty + Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadLeft(TheThreadIdWidth) + TheThreadIdDelimiter + message;
        }
        
        #endregion Private Methods - Static
    }
    #endregion Performance Logger
}
