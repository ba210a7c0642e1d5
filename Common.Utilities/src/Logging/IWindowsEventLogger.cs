/*
 * Writes one Windows event log entry, by default an Information entry with event ID 1, and reports
 * the outcome as a bool.
 */
using System.Diagnostics;

namespace Common.Utilities.Logging
{
    internal interface IWindowsEventLogger
    {
        bool WriteEventLog(string eventMessage, string eventSource = null, EventLogEntryType entryType = EventLogEntryType.Information, int eventId = 1);
    }
}
