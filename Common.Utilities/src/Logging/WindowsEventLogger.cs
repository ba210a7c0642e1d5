/*
 * Writes messages to the Windows Application event log through a cached EventLog. Its source is
 * created on first use and rebuilt whenever a call names a different source. WriteEventLog is the
 * single path to the log. When no source is given, it uses the entry assembly's name, or "Unknown"
 * if that lookup throws. It reports every failure as false instead of throwing. The ILogger
 * methods map levels to entry types, and the SensitiveString overloads pass on the value's
 * ToString result.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Common.Utilities.Security.Data;

namespace Common.Utilities.Logging
{
    /// <summary>
    /// As an ILogger, a message within CurrentLevel becomes an entry under the entry assembly's
    /// name: errors and exceptions as Error entries, warnings as Warning entries, the rest as
    /// Information.
    /// </summary>
    internal class WindowsEventLogger : IWindowsEventLogger, ILogger
    {
        private const string TargetLog = "Application";
        private EventLog _eventLogger;
        public string EventApplication { get; set; }

        private void InitLog(string eventSource)
        {
            // An exception from checking or creating the source propagates to WriteEventLog's
            // catch, which returns false.
            if (!EventLog.SourceExists(eventSource))
            {
                EventLog.CreateEventSource(eventSource, TargetLog);
            }
            EventApplication = eventSource;
            _eventLogger = new EventLog { Source = EventApplication, Log = TargetLog };
        }

        public bool WriteEventLog(string eventMessage, string eventSource = null, EventLogEntryType entryType = EventLogEntryType.Information, int eventId = 1)
        {
            if (eventSource == null)
            {
                try
                {
                    eventSource = Assembly.GetEntryAssembly().GetName().Name;
                }
                catch (System.Exception)
                {
                    eventSource = "Unknown";
                }
            }
            try
            {
                // Only one source is cached, so alternating between two sources rebuilds the
                // EventLog on every call.
                if (_eventLogger == null || EventApplication != eventSource)
                {
                    InitLog(eventSource);
                }
                if (_eventLogger != null)
                {
                    _eventLogger.WriteEntry(eventMessage, entryType, eventId);
                }
                else
                {
                    return false;
                }
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public LoggingLevel CurrentLevel { get; set; } = LoggingLevel.Message;

        /// <summary>
        /// Messages at a level ranked above CurrentLevel, which defaults to Message, are dropped
        /// without any entry. The return value of WriteEventLog is discarded here.
        /// </summary>
        public void Log(string message, LoggingLevel level = LoggingLevel.Message)
        {
            if (level <= CurrentLevel)
            {
                WriteEventLog(message, null, level == LoggingLevel.Error ? EventLogEntryType.Error
                    : level == LoggingLevel.Warning ? EventLogEntryType.Warning : EventLogEntryType.Information);
            }
        }

        public void Log(SensitiveString message, LoggingLevel level = LoggingLevel.Message)
        {
            Log(message?.ToString(), level);
        }

        /// <summary>
        /// LogMessage, LogError and LogException do not consult CurrentLevel and always attempt a
        /// write.
        /// </summary>
        public bool LogMessage(string message)
        {
            return WriteEventLog(message);
        }

        public bool LogMessage(SensitiveString message)
        {
            return WriteEventLog(message?.ToString());
        }

        public bool LogError(string message)
        {
            return WriteEventLog(message, null, EventLogEntryType.Error);
        }

        public bool LogError(SensitiveString message)
        {
            return LogError(message?.ToString());
        }

        /// <summary>
        /// The critical flag has no effect. The exception's full ToString text, including its stack
        /// trace, is written as an Error entry.
        /// </summary>
        public bool LogException(Exception ex, bool critical = false)
        {
            return WriteEventLog(ex.ToString(), null, EventLogEntryType.Error);
        }
    }
}
