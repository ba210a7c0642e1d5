using System.Diagnostics;
using System.Reflection;

namespace Common.Utilities.Logging
{
    internal class WindowsEventLogger : IWindowsEventLogger
    {
        private const string TargetLog = "Application";
        private EventLog _eventLogger;
        public string EventApplication { get; set; }

        private void InitLog(string eventSource)
        {
            // Checking for or creating an event source usually needs administrative rights. Any
            // failure here is caught by WriteEventLog, which then returns false.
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
                    // GetEntryAssembly can be null, for example when called from unmanaged hosts.
                    // The resulting exception falls back to "Unknown".
                    eventSource = Assembly.GetEntryAssembly().GetName().Name;
                }
                catch (System.Exception)
                {
                    eventSource = "Unknown";
                }
            }
            try
            {
                // The event log is rebuilt whenever the source changes, so alternating sources set
                // it up again on every call.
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
    }
}
