/*
 * Runs the installer side of the update service. On start it logs the token set version and writes
 * default install-window settings when none exist. It then polls the update handler every 30
 * seconds until stopped.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using CalraNix.Common.EzUpdate;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Data.Security;
using Timer = System.Timers.Timer;

namespace BravaTo.Utilities
{
    internal class InstallerService : IInstallerService
    {
        private readonly ILogger _logger;
        private readonly IEzUpdateHandler _ezUpdateHandler;
        private readonly IEzUpdateConfigRead _updaterConfigReadFromRegistry;
        private readonly IEzUpdateConfigWrite _updaterConfigWriteToRegistry;
        private readonly Timer _getMessageTimer;
        private readonly ITokenVault _tokenVault;

        public InstallerService()
        {
            _logger = Container.Get<ILogger>("LoggerForOEUInstallService");
            _tokenVault = Container.Get<ITokenVault>(null);
            _ezUpdateHandler = Container.Get<IEzUpdateHandler>(null);
            _updaterConfigReadFromRegistry = Container.Get<IEzUpdateConfigRead>(null);
            _updaterConfigWriteToRegistry = Container.Get<IEzUpdateConfigWrite>(null);

            // Created disabled; AutoReset keeps its default of true, so once started it fires
            // every 30 seconds.
            _getMessageTimer = new Timer {Enabled = false, Interval = 30000}; //30 Seconds
            _getMessageTimer.Elapsed += getMessageTick;
        }

        public void Start()
        {
            _logger.Log("Installer Service Started.");

            // A missing token set only logs a warning and does not stop the service from starting.
            try
            {
                _logger.Log($"Installer Service Using Token Set Version: {_tokenVault.GetTokenSetVersion()}");
            }
            catch
            {
                _logger.Log("Installer Service Token Set Not Found", LoggingLevel.Warning);
            }

            try
            {
                // Defaults are written only when no schedule option is stored: daily on all seven
                // days, with a window from 02:00 to 05:00.
                if (_updaterConfigReadFromRegistry.WhenToInstall == InstallationOptions.Undefined)

                {
                    _updaterConfigWriteToRegistry.SetWhenToInstall(InstallationOptions.Daily);
                    _updaterConfigWriteToRegistry.SetDaysToInstall(new List<DayOfWeek>()
                    {
                        DayOfWeek.Monday
                        , DayOfWeek.Tuesday
                        , DayOfWeek.Wednesday
                        , DayOfWeek.Thursday
                        , DayOfWeek.Friday
                        , DayOfWeek.Saturday
                        , DayOfWeek.Sunday
                    });
                    // Start and end are today's date at 02:00 and 05:00, built from midnight plus
                    // hours.
                    _updaterConfigWriteToRegistry.SetStartTime(DateTime.Today.AddHours(2));
                    _updaterConfigWriteToRegistry.SetEndTime(DateTime.Today.AddHours(5));
                    _logger.Log("Saving default auto config values to registry is completed.");
                }
            }
            catch (Exception ex)
            {
                // A failure writing the defaults is logged, and polling still starts.
                _logger.Log("Saving default auto config values to registry is failed.", LoggingLevel.Warning);
                _logger.Log(ex.Message, LoggingLevel.Error);
            }

            _getMessageTimer.Enabled = true;
            _getMessageTimer.Start();
        }

        /// <summary>
        /// Stops polling only; an install already scheduled inside the handler keeps its own timer.
        /// </summary>
        public void Stop()
        {
            _logger.Log("Installer Service stopped.");

            _getMessageTimer.Stop();
            _getMessageTimer.Enabled = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread on each 30-second tick; errors are handled inside
        /// CheckForAndHandleMessages.
        /// </summary>
        private void getMessageTick(object source, ElapsedEventArgs e)
        {
            _ezUpdateHandler.CheckForAndHandleMessages();
        }
    }
}
