/*
 * Logging severities numbered from Error at 1 up to DebugDetail at 6, so the value 0 names no
 * level.
 */
using System.Runtime.InteropServices;

namespace Common.Utilities.Logging
{
    [ComVisible(false)]
    internal enum LoggingLevel
    {
        Error = 1,
        Warning = 2,
        Message = 3,
        Status = 4,
        Debug = 5,
        DebugDetail = 6
    }
}
