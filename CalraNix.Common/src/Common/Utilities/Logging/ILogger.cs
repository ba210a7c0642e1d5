using System;
using Common.Utilities.Security.Data;

namespace Common.Utilities.Logging
{
    /// <summary>
    /// The logger the updater code (CalraNix.Common and the programs on it) gets from the container:
    /// a message at a level, passed on only when the level is within CurrentLevel.
    /// </summary>
    internal interface ILogger
    {
        LoggingLevel CurrentLevel { get; set; }

        void Log(string message, LoggingLevel level = LoggingLevel.Message);

        void Log(SensitiveString message, LoggingLevel level = LoggingLevel.Message);

        bool LogMessage(string message);

        bool LogMessage(SensitiveString message);

        bool LogError(string message);

        bool LogError(SensitiveString message);

        bool LogException(Exception ex, bool critical = false);
    }
}
