/*
 * Handles an exception that reached the application domain: it logs the exception to a critical
 * error log that wraps daily, then restarts the process or exits. The restart happens without
 * asking when the exception's text contains any known string, and otherwise only if the user
 * answers Yes. If logging or prompting throws, both exceptions are shown and logged, and every
 * path calls EnvironmentExit(0). The logger is opened on each call and closed in finally, and
 * Dispose disposes it.
 */
using System.Linq;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Helper;
using Common.Utilities.Logging;
using Common.Utilities.Utilities;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace NORNEZA.Services.Host.Helpers
{
    internal class UnhandledExceptionHelper : IDisposable
    {
        /// <summary>
        /// Set at the start of each handling call; UserPrompt and the status messages read it.
        /// </summary>
        private string _applicationName;
        private readonly IProcessHelper _processHelper;
        private readonly IMessageBoxSerivce _messageBoxSerivce;
        private readonly GenericLogger _logger;
        /// <summary>
        /// Matched as case-sensitive substrings of the exception's full ToString text, which
        /// includes the type, message, stack trace and inner exceptions.
        /// </summary>
        private readonly string[] _knownExceptions;

        private const string UserPromptCaption = "Application Error";
        private const string FatalPrompt = "Fatal Error. Could not write the error to the log. Reason:";
        private const string FatalCaption = "Fatal Error";
        private const string FileNamePrefix = "CriticalErrorLog";
        private const string ErrorLogMessageLevel1 = "Exception Handling: Exception in Current Domain";
        private const string ErrorLogMessageLevel2 = "Exception Handling: Internal Exception";
        private const string ApplicationRestartStatus = "Attempting Restart on Application: ";
        private const string KnownExceptionStatus = "Known Exception Found - Restarting ";

        private string UserPrompt
        {
            get
            {
                return "An application error has occurred in " + _applicationName + ".\nThe issue has been logged, and the application\nshould be re-started to avoid further issues.\n\nWould you like to restart " + _applicationName + " now?";
            }
        }

        public UnhandledExceptionHelper(string[] knownExceptions, IProcessHelper processHelper, IMessageBoxSerivce messageBoxSerivce, GenericLogger logger)
        {
            _knownExceptions = knownExceptions;
            _logger = logger;
            _messageBoxSerivce = messageBoxSerivce;
            _processHelper = processHelper;
        }

        /// <summary>
        /// Builds the default logger, message box service and process helper itself.
        /// </summary>
        public UnhandledExceptionHelper(string[] knownExpecptions)
        {
            _knownExceptions = knownExpecptions;
            _logger = new GenericLogger();
            _messageBoxSerivce = new MessageBoxService();
            _processHelper = new ProcessUtilities();
        }

        internal void CurrentDomainUnhandledException(Exception e, string processName, string applicationName)
        {
            _applicationName = applicationName;

            try
            {
                _logger.Open(AppUtilities.GetAppName(SupportedApps.RCM), FileNamePrefix, LogWrapFrequency.Daily);
                _logger.CurrentLevel = LoggingLevel.Debug;
                LogException(e, ErrorLogMessageLevel1);

                // A known exception short-circuits the check, so the user is not prompted.
                if (ExceptionIsKnown(e) || _messageBoxSerivce.Show(UserPrompt, UserPromptCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Error) == DialogResult.Yes)
                {
                    _logger.LogStatus(ApplicationRestartStatus + _applicationName);
                    // The new process is started from processName before this one exits.
                    _processHelper.StartNewProcess(new ProcessStartInfo(processName));
                    _processHelper.EnvironmentExit(0);
                }
                else
                {
                    _processHelper.EnvironmentExit(0);
                }
            }
            catch (Exception ex)
            {
                // The nested try makes sure exit still runs if showing or logging fails again, for
                // example when the logger never opened.
                try
                {
                    _messageBoxSerivce.Show(FatalPrompt + ex, FatalCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _messageBoxSerivce.Show(FatalPrompt + e, FatalCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    LogException(e, ErrorLogMessageLevel1);
                    LogException(ex, ErrorLogMessageLevel2);
                }
                finally
                {
                    _processHelper.EnvironmentExit(0);
                }
            }
            finally
            {
                _logger.Close();
            }
        }

        private bool ExceptionIsKnown(Exception exception)
        {
            // Example: a known entry "TimeoutException" matches any exception whose text contains
            // that word, including in an inner exception.
            if (_knownExceptions.Any(s => exception.ToString().Contains(s)))
            {
                _logger.LogStatus(KnownExceptionStatus + _applicationName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes three separate error entries; inner exceptions are not logged here.
        /// </summary>
        private void LogException(Exception exception, string errorLogMessage)
        {
            _logger.LogError(errorLogMessage);
            _logger.LogError(exception.Message);
            _logger.LogError(exception.StackTrace);
        }

        public void Dispose()
        {
            _logger.Dispose();
        }
    }
}
