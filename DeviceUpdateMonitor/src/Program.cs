/*
 * Runs the monitor as a single instance per named mutex. It tries to take DeviceUpdateMonitorMutex
 * without waiting and exits at once if it is not acquired. Otherwise it builds the concrete
 * dependencies and blocks in StartMonitoring. The mutex handle is closed in finally on every exit
 * path.
 */
using System;
using System.Threading;
using Common.Data.Utilities.CaKeyFileHelper;
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad;
using ICommonProcessHelper = Common.Utilities.CommonInterfaces.IProcessHelper;
using ProcessUtilities = Common.Utilities.Utilities.ProcessUtilities;

namespace DeviceUpdateMonitor
{
    internal class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
			var mutexRunOnce = new Mutex(false, "DeviceUpdateMonitorMutex");
            try
            {
                // A timeout of 0 makes WaitOne return at once, with false when the mutex is not
                // acquired.
                if (!mutexRunOnce.WaitOne(0, false))
                {
                    return;
                }

                // This CA key file and settings instance are shared by the request utilities and
                // the monitor, so both read and write the same objects.
                ICaKeyFile caKeyFile = new CaKeyFile();
                ISettings settings = SettingsAccess.Settings;

                IUpdateRequestUtilities requestUtils = new UpdateRequestUtilities(caKeyFile, settings);
                IPinPadDevice2 pinPad = new PinPadDevice2();
                ICommonProcessHelper processHelper = new ProcessUtilities();

                IMonitor monitor;

                monitor = new Monitor(requestUtils, caKeyFile, pinPad, processHelper, settings);
                monitor.StartMonitoring();
            }
            finally
            {
                mutexRunOnce.Close();
            }
        }
    }
}
