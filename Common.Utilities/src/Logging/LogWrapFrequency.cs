using System.Runtime.InteropServices;

namespace Common.Utilities.Logging
{
    /// <summary>
    /// How often a new log file is started; Never keeps one file.
    /// </summary>
    [ComVisible(false)]
    internal enum LogWrapFrequency
    {
        Daily = 0,
        Weekly = 1,
        Monthly = 2,
        Never = 3,
        /// <summary>
        /// A new file for each start of the process.
        /// </summary>
        EveryStartup = 4
    }
}
