/*
 * Keeps polling the store of scheduled device updates and applies each due update to the PIN pad
 * until nothing is scheduled or an update attempt ends the loop. A named mutex is created once an
 * update is due, and its handle is closed after an attempt if no update is due any more. One
 * failure counter is shared by all update types. When it reaches MaxLoadAttempts, the next failure
 * writes a setting that forces the update during a transaction and ends the loop. A firmware
 * success unschedules all three types, a forms success unschedules forms and CA key, and a CA key
 * success unschedules only itself.
 */
using System;
using System.Threading;
using Common.Data.Utilities.CaKeyFileHelper;
using Common.Data.Utilities.DeviceUpdateRequest;
using Common.Utilities.Logging;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using VelraLio.Hardware.PinPad;
using VelraLio.Hardware.PinPad.Devices;
using ICommonProcessHelper = Common.Utilities.CommonInterfaces.IProcessHelper;
using ProcessUtilities = Common.Utilities.Utilities.ProcessUtilities;

namespace DeviceUpdateMonitor
{
    /// <summary>
    /// Program depends only on this to start the blocking polling loop.
    /// </summary>
    public interface IMonitor
    {
        void StartMonitoring();
    }

    public class Monitor : IMonitor
    {
        private readonly IUpdateRequestUtilities _requestUtils;
        private readonly ICaKeyFile _caKeyFile;
        private readonly IPinPadDevice2 _pinPadDevice;
        private readonly ICommonProcessHelper _processHelper;
        private readonly ISettings _settings;
        /// <summary>
        /// Stays null until RequestDeviceAccess sees an update that is due now; it is created with
        /// initiallyOwned false.
        /// </summary>
        private Mutex _mutexNeedDeviceAccess;
        private const int MaxLoadAttempts = 100;
        /// <summary>
        /// Shared by firmware, forms and CA key attempts, so failures of different types add up
        /// toward MaxLoadAttempts.
        /// </summary>
        private int _loadAttempts;
        /// <summary>
        /// Set once the device reports UI suppression support, and from then on passed to every
        /// ApplyAnyAvailableUpdates call.
        /// </summary>
        private bool _suppressUi;

        /// <summary>
        /// Program passes the same settings and CA key file instances that it also gave to the
        /// request utilities.
        /// </summary>
        internal Monitor(IUpdateRequestUtilities requestUtils, ICaKeyFile caKeyFile, IPinPadDevice2 pinPadDevice, ICommonProcessHelper processHelper, ISettings settings)
        {
            _settings = settings;
            _processHelper = processHelper;
            _requestUtils = requestUtils;
            _caKeyFile = caKeyFile;
            _pinPadDevice = pinPadDevice;
            _processHelper = processHelper;
        }

        /// <summary>
        /// Blocks the caller. Each pass waits 3000 ms before asking which update is due, so a due
        /// update starts at least three seconds after the check. The loop ends when no update is
        /// scheduled or when UpdateDevice returns true, either on success or once the retry limit
        /// is reached.
        /// </summary>
        public void StartMonitoring()
        {
            RequestDeviceAccess();

            while (_requestUtils.ScheduledUpdateExists())
            {
                _processHelper.ThreadSleep(3000);

                var updateToRun = _requestUtils.ShouldRunUpdateNow();
                if (updateToRun != UpdateType.NoUpdateAvailable)
                {
                    RequestDeviceAccess();
                    if (UpdateDevice(updateToRun))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The mutex is only created when there is no handle yet and ShouldRunUpdateNow reports a
        /// due update.
        /// </summary>
        private void RequestDeviceAccess()
        {
            if (_mutexNeedDeviceAccess == null)
            {
                if (_requestUtils.ShouldRunUpdateNow() != UpdateType.NoUpdateAvailable)
                {
                    _mutexNeedDeviceAccess = new Mutex(false, "NeedDeviceAccessMutex");
                }
            }
        }

        /// <summary>
        /// The handle is closed only when no update is due after the attempt. If another update is
        /// still due, the mutex stays open for the next pass.
        /// </summary>
        private void ClearDeviceAccessRequest()
        {
            if (_mutexNeedDeviceAccess != null)
            {
                if (_requestUtils.ShouldRunUpdateNow() == UpdateType.NoUpdateAvailable)
                {
                    _mutexNeedDeviceAccess.Close();
                }
            }
        }

        /// <summary>
        /// Turns on status and prompt suppression before dispatching, if the device supports it.
        /// The finally block clears the access request even when an update throws, including the
        /// ArgumentOutOfRangeException for an unknown type. NoUpdateAvailable returns false.
        /// </summary>
        private bool UpdateDevice(UpdateType updateToRun)
        {
            bool suppressFeature;
            bool updated = false;
            _pinPadDevice.SupportsFeature(Features.PP_F_SCA_SUPPRESS_UI, out suppressFeature);
            if (suppressFeature)
            {
                _pinPadDevice.SuppressStatusUi = true;
                _pinPadDevice.SuppressUiPrompts = true;
                _suppressUi = true;
            }

            try
            {
                switch (updateToRun)
                {
                    case UpdateType.NoUpdateAvailable:
                        break;

                    case UpdateType.CaKeyFile:
                        updated = RunCaKeyUpdate();
                        break;

                    case UpdateType.DeviceForms:
                        updated = RunDeviceFormsUpdate();
                        break;

                    case UpdateType.DeviceFirmware:
                        updated = RunDeviceFirmwareUpdate();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("updateToRun", updateToRun, null);
                }
                
            }
            finally
            {
                ClearDeviceAccessRequest();
            }

            return updated;
        }

        /// <summary>
        /// Any response code other than Success counts as a failure.
        /// </summary>
        private bool ApplyAnyAvailableUpdates()
        {
            var success = _pinPadDevice.ApplyAnyAvailableUpdates(_suppressUi);
            return success == ResponseCodes.Success;
        }

        /// <summary>
        /// Counter trace: each failure while the counter is 0 to 99 adds one. The failure after the
        /// counter reaches 100 writes ForceDuringTransaction under the firmware delayed-update path
        /// and reports success, so the loop stops.
        /// </summary>
        private bool RunDeviceFirmwareUpdate()
        {
            bool success = false;
            if (ApplyAnyAvailableUpdates())
            {
                _requestUtils.UnScheduleUpdate(UpdateType.DeviceFirmware);
                _requestUtils.UnScheduleUpdate(UpdateType.DeviceForms);
                _requestUtils.UnScheduleUpdate(UpdateType.CaKeyFile);
                success = true;
            }
            else if (_loadAttempts < MaxLoadAttempts)
            {
                _loadAttempts++;
            }
            else if (_loadAttempts == MaxLoadAttempts)
            {
                // The key is the delayed-update settings path with ForceDuringTransaction
                // appended. It is written at machine scope as the string True.
                this._settings.Write(
                    this._requestUtils.SettingsPathForDelayedUpdate(UpdateType.DeviceFirmware) +
                    "ForceDuringTransaction", "True", SettingScope.Machine, "string");
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Follows the same counter rules as the firmware update, but on success it leaves any
        /// firmware schedule in place.
        /// </summary>
        private bool RunDeviceFormsUpdate()
        {
            bool success = false;
            if (ApplyAnyAvailableUpdates())
            {
                _requestUtils.UnScheduleUpdate(UpdateType.DeviceForms);
                _requestUtils.UnScheduleUpdate(UpdateType.CaKeyFile);
                success = true;
            }
            else if (_loadAttempts < MaxLoadAttempts)
            {
                _loadAttempts++;
            }
            else if (_loadAttempts == MaxLoadAttempts)
            {
                this._settings.Write(this._requestUtils.SettingsPathForDelayedUpdate(UpdateType.DeviceForms) + "ForceDuringTransaction", "True", SettingScope.Machine, "string");
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Only this update type logs its failures. The failure text from LoadKeyToDevice is logged
        /// at status level in a log that is opened and closed on each failed attempt.
        /// </summary>
        private bool RunCaKeyUpdate()
        {
            bool success = false;

            string message = "";
            if (LoadKeyToDevice(ref message))
            {
                _requestUtils.UnScheduleUpdate(UpdateType.CaKeyFile);
                success = true;
            }
            else if (_loadAttempts < MaxLoadAttempts)
            {
                var log = new GenericLogger();
                log.Open(AppUtilities.GetAppName(SupportedApps.DeviceUpdateMonitor),
                    "DeviceUpdateMonitor", LogWrapFrequency.EveryStartup);

                log.CurrentLevel = LoggingLevel.Status;
                log.LogStatus(message + ": Could not update device now.  Will continue to retry.");

                log.Close();

                _loadAttempts++;
            }
            else if (_loadAttempts == MaxLoadAttempts)
            {
                // At the limit, the force flag goes through the CA key file helper instead of the
                // machine settings used by the other two types.
                _caKeyFile.SaveSetting("ForceCaKeyUpdateDuringTransaction", "True");
                success = true;
            }

            return success;
        }

        /// <summary>
        /// The device is reset and configured, then SilentInit and Close run whatever the result,
        /// so the device is closed before the outcome is checked. message is changed only on
        /// failure.
        /// </summary>
        public bool LoadKeyToDevice(ref string message)
        {
            _pinPadDevice.Reset();
            ResponseCodes result = _pinPadDevice.EmvConfigureDevice();

            _pinPadDevice.SilentInit();
            _pinPadDevice.Close();

            if (result == ResponseCodes.Success)
            {
                // On success, the CA key file settings record that no load is needed and store the
                // current version. They also reset the postpone count to 5 and clear the last
                // prompt.
                _caKeyFile.SaveSetting("CAKeyFileLoadRequired", "False");
                _caKeyFile.SaveSetting("CaKeyFileVersionOnDevice", _caKeyFile.GetCurrentCaKeyFileVersion());
                _caKeyFile.SaveSetting("CaKeyFileLoadPostponeCount", 5.ToString());
                _caKeyFile.SaveSetting("LastCaKeyFileLoadPrompt", "");
            }
            else
            {
                message = "The EMV security file was not loaded:  " + _pinPadDevice.GetResultMessage(result);
                return false;
            }

            return true;
        }
    }
}
