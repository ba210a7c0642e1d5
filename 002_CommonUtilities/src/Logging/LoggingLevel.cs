using System.Runtime.InteropServices;

namespace Common.Utilities.Logging
{
    /// <summary>
    /// Lower numbers are more severe; a level filter passes everything up to its own value.
    /// </summary>
    [ComVisible(false)]
    internal enum LoggingLevel
    {
        Error = 1,
        Warning = 2,
        Message = 3,
        Status = 4,
        Debug = 5,
        DebugDetail = 6,
        /// <summary>
        /// The level the XLCloud client starts at: everything, the gateway traffic included.
        /// </summary>
        NetworkCommunication = DebugDetail,
        /// <summary>
        /// Names the updater code (CalraNix.Common, VelraLio.Updater) logs with, each standing on the
        /// level of the same weight above: Production passes every filter.
        /// </summary>
        Production = Error,
        Errors = Error,
        Warn = Warning,
        WarningError = Warning,
        Info = Message,
        Information = Message,
        Verbose = Debug,
        Trace = DebugDetail,
        Finest = DebugDetail
    }
}
