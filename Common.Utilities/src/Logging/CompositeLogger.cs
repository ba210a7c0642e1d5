/*
 * Sends each logging call on to the loggers in LogsToUse through the one helper Each, which every
 * public method uses; only the two Log overloads check CurrentLevel first.
 */
using System;
using System.Collections.Generic;
using Common.Utilities.Security.Data;

namespace Common.Utilities.Logging
{
    /// <summary>
    /// One logger over several: a message within CurrentLevel goes to every logger of LogsToUse,
    /// which applies its own level too. The bool calls answer true when every logger did.
    /// </summary>
    internal class CompositeLogger : ILogger
    {
        public List<ILogger> LogsToUse { get; } = new List<ILogger>();

        public LoggingLevel CurrentLevel { get; set; } = LoggingLevel.Message;

        public void Log(string message, LoggingLevel level = LoggingLevel.Message)
        {
            if (level <= CurrentLevel)
            {
                // The lambda returns true only so the void Log can share Each; the results are
                // discarded.
                Each(l => { l.Log(message, level); return true; });
            }
        }

        public void Log(SensitiveString message, LoggingLevel level = LoggingLevel.Message)
        {
            if (level <= CurrentLevel)
            {
                Each(l => { l.Log(message, level); return true; });
            }
        }

        /// <summary>
        /// LogMessage, LogError and LogException skip the CurrentLevel check and leave filtering to
        /// each inner logger.
        /// </summary>
        public bool LogMessage(string message)
        {
            return Each(l => l.LogMessage(message));
        }

        public bool LogMessage(SensitiveString message)
        {
            return Each(l => l.LogMessage(message));
        }

        public bool LogError(string message)
        {
            return Each(l => l.LogError(message));
        }

        public bool LogError(SensitiveString message)
        {
            return Each(l => l.LogError(message));
        }

        public bool LogException(Exception ex, bool critical = false)
        {
            return Each(l => l.LogException(ex, critical));
        }

        private bool Each(Func<ILogger, bool> call)
        {
            var all = true;
            foreach (var logger in LogsToUse)
            {
                // &= does not short-circuit, so a logger that returns false does not stop the
                // later ones from being called; an empty LogsToUse gives true.
                all &= call(logger);
            }
            return all;
        }
    }
}
