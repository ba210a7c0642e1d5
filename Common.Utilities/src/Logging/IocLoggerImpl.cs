/*
 * Keeps one process-wide object-creation logger. Its setter stores null in place of the assigned
 * logger when any loaded assembly's name starts with one of three framework prefixes. The
 * implementation writes each message as a Status entry through one shared file logger. It opens
 * and closes the file around every write, and writes only when Mode.isDebugSecure is set.
 */
using System;
using System.Linq;
using Common.Utilities.Settings;

namespace Common.Utilities.Logging
{
    #region Ioc Implementation

    internal static class IocLogger
    {
        private static IIocLogger _currentLog;

        public static IIocLogger CurrentLog
        {
            get { return _currentLog; }
            // The assembly scan runs on every assignment, so the outcome reflects the assemblies
            // loaded at the time of that set.
            internal set
            {
                // Init Here
                bool nunit =
                    AppDomain.CurrentDomain
                        .GetAssemblies()
                        .Any(a => a.FullName.ToLowerInvariant().StartsWith("nunit.framework"));

                // Other Testing Frameworks here
                bool moq =
                    AppDomain.CurrentDomain
                        .GetAssemblies()
                        .Any(a => a.FullName.ToLowerInvariant().StartsWith("moq"));
                bool vsqt =
                    AppDomain.CurrentDomain
                        .GetAssemblies()
                        .Any(
                            a =>
                                a.FullName.ToLowerInvariant()
                                    .StartsWith("microsoft.visualstudio.qualitytools.unittestframework"));

                // A single match among the three prefixes is enough to discard the value.
                if (vsqt || moq || nunit)
                {
                    _currentLog = null;
                    return;
                }

                _currentLog = value;
            }
        }
    }
    /// <summary>
    /// Logger for Ioc Object Creation
    /// </summary>
    internal class IocLoggerImp : IIocLogger
    {
        /// <summary>
        /// Static, so every IocLoggerImp instance shares one file logger and its open count.
        /// </summary>
        private static readonly SimpleLogger TheLog = new SimpleLogger();

        public void WriteToLog(string message)
        {
            if (!Mode.isDebugSecure)
            {
                return;
            }
            // Open and Close are paired inside each call, so the file is held open only for the
            // one write.
            TheLog.Open("TelriLin_Debug", "Ioc", LogWrapFrequency.Daily);
            TheLog.CurrentLevel = LoggingLevel.DebugDetail;
            TheLog.LogStatus(message);
            TheLog.Close();
        }
    }
    #endregion
}
