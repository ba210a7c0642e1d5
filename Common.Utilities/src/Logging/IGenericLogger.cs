using System;

namespace Common.Utilities.Logging
{
    /// <summary>
    /// Log file contract; a message is written only when its level is at or below CurrentLevel.
    /// </summary>
    internal interface IGenericLogger
    {
        string ClientResponse { get; }
        LoggingLevel CurrentLevel { get; set; }
        /// <summary>
        /// Writes a blank line only if messageLevel passes the current level filter.
        /// </summary>
        bool AddLineBreak(LoggingLevel messageLevel);
        void Close();
        void Dispose();
        bool LogDebug(string debugInfo);
        bool LogDebugDetail(string debugInfo);
        bool LogError(string message);
        /// <summary>
        /// The critical flag marks exceptions that should stand out from routine errors.
        /// </summary>
        bool LogException(Exception ex, bool critical);
        /// <summary>
        /// Checks for a log file split by both application and library, matching the three-argument
        /// Open.
        /// </summary>
        bool LogFileExists(string application, string library, LogWrapFrequency frequency);
        bool LogMessage(string message);
        /// <summary>
        /// Records an error in the log without the result reporting back to the caller.
        /// </summary>
        void LogSilentError(string message);
        bool LogStatus(string statusMessage);

        bool LogWarning(string warning);

        /// <summary>
        /// Opens a log named for the application only, rolled over at the given frequency.
        /// </summary>
        void Open(string application, LogWrapFrequency frequency);

        /// <summary>
        /// New logging option to split up log files by host application AND Library
        /// </summary>
        void Open(string application, string library, LogWrapFrequency frequency);

        /// <summary>
        /// Opens the separate debug log, whose path SetDebugXl2LogPath may override first.
        /// </summary>
        void OpenDebugXl2Log();

        /// <summary>
        /// This method allows the logger to override the default path to the debug xl2 logfile (optional)
        /// </summary>
        void SetDebugXl2LogPath(string debugXl2LogPath);
    }
} 
