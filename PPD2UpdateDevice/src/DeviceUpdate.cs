/*
 * Runs one pin pad update pass and reports each step through two events, which the caller must
 * subscribe to before starting. RunUpdate clears every scheduled update prompt, initializes the
 * device silently and checks for a device or forms update. It hands the result to ValidateUpdate,
 * which decides whether PerformUpdate applies updates, and finally calls SilentInit again. The
 * device object sits in a static field shared by every instance; RunUpdate creates it and Dispose
 * clears it, so ValidateUpdate and PerformUpdate rely on RunUpdate having set it first.
 */
namespace PPD2UpdateDevice
{
    using System;
    using System.Linq;
    using Common.Data.Utilities.DeviceUpdateRequest;
    using VelraLio.Hardware.PinPad;
    using VelraLio.Hardware.PinPad.Devices;

    internal class DeviceUpdate
        : IDisposable
    {
        public event ReportProgressHandler ReportProgress;
        public event ReportErrorHandler ReportError;

        /// <summary>
        /// Copied from RunUpdate's argument and passed to ApplyAnyAvailableUpdates, so the update
        /// itself runs with or without UI.
        /// </summary>
        private bool _suppressUi;

        private static PinPadDevice2 _ppd;

        /// <summary>
        /// Returns false when either event has no subscriber, or when initialization, the update
        /// check or the final SilentInit fails. Returns true when no device is configured, the
        /// device does not support updates, or every step completes. A failure inside PerformUpdate
        /// is reported through ReportError but does not change the return value.
        /// </summary>
        public bool RunUpdate(bool updateSilently)
        {
            bool updateIsAvailable, updateIsRequired;

            // Save the setting
            _suppressUi = updateSilently;

            // Every later step reports through both events, so without subscribers nothing runs
            // and no prompt is reset.
            if (ReportProgress == null || ReportError == null)
            {
                return false;
            }

            // "PP Device update process started".
            ReportProgress("Pin Pad Device Update Process Started");

            // At the very start of the update process, reset all the flags in the PersonalDeviceBase row to false.
            ReportProgress("Reset all Device Prompts");

            IUpdateRequestUtilities updateRequestUtilities = new UpdateRequestUtilities();

            // Unscheduled all prompts
            foreach (UpdateType value in Enum.GetValues(typeof(UpdateType)).Cast<UpdateType>())
            {
                // Iterates every UpdateType value, so a value added to the enum is unscheduled
                // here without further change.
                updateRequestUtilities.UnScheduleUpdate(value);
            }

            ReportProgress("Reset all Device Prompts - Completed");

            _ppd = new PinPadDevice2();

            // "Update Utility initializing pin pad".
            ReportProgress("Initializing Device");

            // Prevent UI from being displayed on Ignition start
            ResponseCodes response = _ppd.SilentInit();

            switch (response)
            {
                case ResponseCodes.Success:
                    ReportProgress("Initializing Device - Success");
                    break;
                // A missing configuration or a cancelled init counts as a normal outcome: progress
                // is reported and the run ends with true, without raising an error.
                case ResponseCodes.DeviceNotConfigured:
                case ResponseCodes.NoDeviceConfigured:
                case ResponseCodes.Cancelled:
                    ReportProgress("Initializing Device - No Device Configured");
                    return true;
                default:
                    ReportError("Initializing Device - Failed", response, _ppd.GetResultMessage(response), true);
                    return false;
            }

            ReportProgress("Checking Device For Update");

            // Ensure the Device Update is clean // step fixed with 64651
            PinPadDevice2.MyPinPad.ClearDeviceCache();

            // Both out flags are assigned here. If the device reports NotSupportedByDevice, the
            // forms check below overwrites only updateIsRequired, and updateIsAvailable keeps this
            // call's value.
            response = _ppd.CheckForDeviceUpdate(out updateIsAvailable, out updateIsRequired);

            // update not needed but attempt to check forms.
            if (response == ResponseCodes.NotSupportedByDevice)
            {
                response = _ppd.CheckForUpdatedFormsForDevice(out updateIsRequired);
            }

            switch (response)
            {
                case ResponseCodes.Success:
                    ReportProgress("Checking Device For Update - Success");
                    ValidateUpdate(updateIsAvailable, updateIsRequired);
                    break;
                // Reached only when the forms check also returned NotSupportedByDevice.
                case ResponseCodes.NotSupportedByDevice:
                    ReportProgress("Checking Device For Update - Device Not Supported - Exiting");
                    return true;
                default:
                    ReportError("Checking Device For Update - Failed", response, _ppd.GetResultMessage(response), true);
                    return false;
            }

            // Shut down the device after version check
            ReportProgress("Closing Connection to Device");

            // Prevent UI from being displayed on Ignition start
            response = _ppd.SilentInit();
            if (response != ResponseCodes.Success)
            {
                ReportError("Closing Connection to Device - Failure");
                return false;
            }

            ReportProgress("Closing Connection to Device - Success");

            return true;
        }

        /// <summary>
        /// Chooses from the two flags. When both are false, updates are still applied so forms can
        /// refresh. When an update is available, whether or not it is required, updates are
        /// applied. When one is required but none is available, a downgrade is reported and the
        /// method returns without updating.
        /// </summary>
        private void ValidateUpdate(bool updateIsAvailable, bool updateIsRequired)
        {
            if (ReportProgress == null || ReportError == null)
            {
                return;
            }

            if (!updateIsAvailable && !updateIsRequired)
            {
                ReportProgress("Checking Device For Update - Success - Update Not Needed - Forms will be refreshed if needed");
            }

            if (updateIsAvailable)
            {
                ReportProgress("Checking Device For Update - Success - Update Available");
            }

            if (updateIsRequired)
            {
                if (updateIsAvailable)
                {
                    ReportProgress("Checking Device For Update - Success - Update Required");
                }
                else
                {
                    ReportProgress("Checking Device For Update - Success - Downgrade Required");
                    return;
                }
            }

            PerformUpdate();
        }

        /// <summary>
        /// Assumes RunUpdate has set _ppd. The Complete message is logged before the result is
        /// checked, so it appears whether the update succeeded or failed.
        /// </summary>
        private void PerformUpdate()
        {
            if (ReportProgress == null || ReportError == null)
            {
                return;
            }

            ReportProgress("Device Update Process - Starting");

            ResponseCodes response = _ppd.ApplyAnyAvailableUpdates(_suppressUi);

            ReportProgress("Device Update Process - Complete");

            if (response != ResponseCodes.Success)
            {
                ReportError("Device Update Process - Failure", response, _ppd.GetResultMessage(response), true);
                return;
            }

            ReportProgress("Device Update Process - Success");
        }

        public void Dispose()
        {
            _ppd = null;
        }

    }
}
