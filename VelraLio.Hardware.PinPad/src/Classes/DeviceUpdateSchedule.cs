/*
 * Loads, edits and saves the pin pad's scheduled update time through a modal dialog.
 * ShowUpdateSchedule starts a fresh schedule model, copies the stored time into it and shows the
 * dialog. SaveSettings can first apply a reboot schedule to the device over a separate connection,
 * and it copies the edited time into the device settings only when that succeeds. The time is then
 * written to the device settings and storage.
 */
using System;
using System.Collections.Generic;
using VelraLio.Hardware.PinPad.Devices;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using VelraLio.Hardware.PinPad.Models;
using VelraLio.Hardware.PinPad.UI.Interfaces;
using static Common.Utilities.Utilities.CrossPlatformUtilities;

namespace VelraLio.Hardware.PinPad.Classes
{
    internal class DeviceUpdateSchedule
    {
        private IUiFactory _ui;
        internal DeviceUpdateSchedule(IUiFactory ui)
        {
            _ui = ui;
        }

        /// <summary>
        /// The dialog is created before LoadSettings fills the new model. The result is the
        /// FormResponse held in the model after the dialog closes.
        /// </summary>
        internal ResponseCodes ShowUpdateSchedule()
        {
            DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdateSchedule = new ModelDeviceUpdateSchedule();

            var dlg = _ui.ReturnPinPadUpdateSchedule();
            LoadSettings();
            dlg.ShowDialog();

            return DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdateSchedule.FormResponse;
        }

        /// <summary>
        /// Without the reboot flag, or when applying the reboot fails, the stored time is written
        /// back unchanged; the edited time is saved only after a successful reboot setup. The
        /// results of SetValues and WriteChangesToStorage are not checked.
        /// </summary>
        internal void SaveSettings(bool scheduleRebootForV4Device)
        {
            if (scheduleRebootForV4Device)
            {
                // Scheduled to restart after update
                ResponseCodes responseCode = ApplyDeviceRebootSettings();
                if (responseCode == ResponseCodes.Success)
                {
                    if(DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdateSchedule!=null)
                        DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceSettings.ScheduledDeviceUpdateTime = DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdateSchedule.ScheduledDeviceUpdateTime;
                }
            }

            Dictionary<string, object> settingsDictionary = new Dictionary<string, object>();
            settingsDictionary.Add("Scheduled Device Update Time", DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceSettings.ScheduledDeviceUpdateTime);
            DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceSettings.SetValues(settingsDictionary);
            DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceSettings.WriteChangesToStorage();

        }

        /// <summary>
        /// A stored year below 1753 is moved forward by 1753 years, so a default DateTime in year 1
        /// becomes year 1754 with the same date and time of day. The result is then copied into the
        /// dialog's model.
        /// </summary>
        internal void LoadSettings()
        {
            //if "Scheduled Device Update Time" not available in device file, the parameters are set to default values.

            if (DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceSettings.ScheduledDeviceUpdateTime.Year < 1753) //sql server datetime type minimum year
            {
                DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceSettings.ScheduledDeviceUpdateTime = DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceSettings.ScheduledDeviceUpdateTime.AddYears(1753);
            }

            DeviceAccessor.DeviceSetup.SetupModel.DeviceUpdateSchedule.ScheduledDeviceUpdateTime = DeviceAccessor.DeviceSetup.SetupModel.Ppd.MyDeviceSettings.ScheduledDeviceUpdateTime;
        }

        
        /// <summary>
        /// Clears the device cache, closes the shared connection and opens a separate PinPadDevice2
        /// to send the reboot status. It then closes that connection and reports the outcome in a
        /// message box. Returns Failure when Init fails or an exception is thrown before
        /// DisplayDeviceRebootStatus returns; otherwise it returns that call's code.
        /// </summary>
        public ResponseCodes ApplyDeviceRebootSettings()
        {
            ResponseCodes rc = ResponseCodes.Failure;
            try
            {
                if (DeviceAccessor.DeviceSetup.SetupModel.Ppd!=null)
                {
                    DeviceAccessor.DeviceSetup.SetupModel.Ppd.ClearDeviceCache();
                }
                
                DeviceAccessor.DeviceSetup.SetupModel.Ppd.Close();

                PinPadDevice2 ppd = new PinPadDevice2();
                if (ppd.Init() == ResponseCodes.Success)
                {
                    rc = ppd.DisplayDeviceRebootStatus();
                    // A failure is logged here and is also shown below, together with its response
                    // message.
                    if(rc != ResponseCodes.Success)
                    {
                        Log.LogError("Error while scheduling restart");
                    }
                    ppd.Close();

                    if (rc == ResponseCodes.Success)
                    {
                        Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox("Successfully applied restart schedule to the device.", DeviceAccessor.DeviceSetup.SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                    }
                    else
                    {
                        Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox("Failed to apply restart schedule to the device:  " + PinPadBaseClass.GetResponseMessage(rc), DeviceAccessor.DeviceSetup.SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                    }
                }
                else
                {
                    Common.Utilities.Utilities.CrossPlatformUtilities.Utility.GenerateMessageBox("Unable to initialize device", DeviceAccessor.DeviceSetup.SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ex, true);
            }
            return rc;
        }
    }
}
