using System;
using Common.Utilities.Security.Data;

namespace Common.Utilities.Logging
{
    /// <summary>
    /// File logger of the updater programs: writes to %ProgramData%\TelriLin Updater\Logs under the
    /// name LibraryName gives (the assembly of the concrete logger unless a subclass names another),
    /// a new file each day. The file is opened on the first message.
    /// </summary>
    internal class PhoneHomeLogger : GenericLogger, ILogger
    {
        private readonly object _openLock = new object();
        private bool _opened;

        public PhoneHomeLogger()
        {
            CurrentLevel = LoggingLevel.Message;
        }

        /// <summary>
        /// Name of the log file.
        /// </summary>
        protected virtual string LibraryName()
        {
            return GetType().Assembly.GetName().Name;
        }

        public void Log(string message, LoggingLevel level = LoggingLevel.Message)
        {
            EnsureOpen();
            base.Log(message, level);
        }

        public void Log(SensitiveString message, LoggingLevel level = LoggingLevel.Message)
        {
            Log(message?.ToString(), level);
        }

        public new bool LogMessage(string message)
        {
            EnsureOpen();
            return base.LogMessage(message);
        }

        public bool LogMessage(SensitiveString message)
        {
            return LogMessage(message?.ToString());
        }

        public override bool LogError(string message)
        {
            EnsureOpen();
            return base.LogError(message);
        }

        public bool LogError(SensitiveString message)
        {
            return LogError(message?.ToString());
        }

        public new bool LogException(Exception ex, bool critical = false)
        {
            EnsureOpen();
            return base.LogException(ex, critical);
        }

        private void EnsureOpen()
        {
            lock (_openLock)
            {
                if (_opened)
                {
                    return;
                }
                Open(global::CalraNix.Common.Constants.CalraNixApplicationFolderName, LibraryName(), LogWrapFrequency.Daily);
                _opened = true;
            }
        }
    }
}
