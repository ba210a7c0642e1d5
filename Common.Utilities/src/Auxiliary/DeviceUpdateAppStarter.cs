using Common.Utilities.Logging;
using Common.Utilities.Utilities;
using System;
using System.Diagnostics;
using System.Threading;
using IO = System.IO;

namespace Common.Utilities.Auxiliary
{
    internal class DeviceUpdateAppStarter : IDeviceUpdateAppStarter
    {
        private readonly CommonInterfaces.IProcessHelper _helper;
        private readonly GenericLogger _logger;
        /// <summary>
        /// Resolved once when the starter is constructed, relative to the install folder found at
        /// that moment. Joined by folder, so the started runtime finds the monitor's folder (its
        /// libraries) on any system.
        /// </summary>
        private string MonitorApplicationName = IO.Path.Combine(Utilities.CrossPlatformUtilities.GetCommonApplicationFolder(), "XpressLink2", "PinPadDevice", "DeviceUpdate", "DeviceUpdateMonitor.exe");

        public DeviceUpdateAppStarter()
        {
            _helper = new ProcessUtilities();
            _logger = new GenericLogger();


        }

        public DeviceUpdateAppStarter(CommonInterfaces.IProcessHelper helper)
        {
            _helper = helper;
            _logger = new GenericLogger();
        }

        public DeviceUpdateAppStarter(CommonInterfaces.IProcessHelper helper, GenericLogger logger)
        {
            _logger = logger;
            _helper = helper;
        }

        public void StartUpdateMonitor()
        {
            // A named mutex is visible system-wide, so it acts as a cross-process guard for
            // launching the monitor.
            Mutex processLaunchMutex = new Mutex(false, "DeviceUpdateMonitorMutex");

            try
            {
                // Wait 0 means that the method will return whether it acquired the lock not, rather and blocking until it acquires the lock
                if (processLaunchMutex.WaitOne(0, false))
                {
                    // The handle is closed right after it is acquired, so the lock is not held
                    // while the monitor runs; if another process holds it at this moment, the
                    // launch is skipped. Close is called again in finally.
                    processLaunchMutex.Close();
                    _helper.StartNewProcess(new ProcessStartInfo(MonitorApplicationName));
                }
            }
            catch (Exception ex)
            {
                // Launch failures are only logged and never reach the caller.
                _logger.LogError("Could not launch DeviceUpdateMonitor\n" + ex.Message);
            }
            finally
            {
                processLaunchMutex.Close();
            }
        }
    }
}
