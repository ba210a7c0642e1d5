/*
 * Runs the pin pad setup dialog and the device actions it offers. ShowSetupWindow builds a fresh
 * SetupModel holding the device catalogue, COM ports and title, records which device name storage
 * lists as configured, and then shows the dialog. The other methods read and change the same
 * SetupModel, above all Ppd, the chosen device or null, and OriginalDeviceName, the name
 * configured when the dialog opened. Most device actions clear the chosen device's cache, save the
 * pending settings to the repository, work through a new PinPadDevice2 or the chosen device, and
 * then either restore the earlier name and values or keep the new ones. OriginalDeviceName is set
 * by GetConfiguredDevice, so ShowSetupWindow has to run before any action that reverts to it.
 */
using System;
using System.Collections.Generic;
using VelraLio.Hardware.PinPad.Devices;
using VelraLio.Hardware.PinPad.Devices.Legacy.Devices;
using VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx;
using VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba;
using VelraLio.Hardware.PinPad.Devices.Serial.Verifone;
using VelraLio.Hardware.PinPad.Devices.Serial.Verifone.Vx;
using DeviceUpdateHelper = VelraLio.Hardware.PinPad.Helper.DeviceUpdateHelper;
using static VelraLio.Hardware.PinPad.Helper.Utility;
using VelraLio.Hardware.PinPad.Interfaces;
using VelraLio.Hardware.PinPad.Models;
using VelraLio.Hardware.PinPad.UI.Interfaces;
using static Common.Utilities.Utilities.CrossPlatformUtilities;
using Common.Utilities.Security.Data;
using Common.Utilities.Models;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using System.Text.RegularExpressions;

namespace VelraLio.Hardware.PinPad.Classes {
    internal class DeviceSetup {
        /// <summary>
        /// Factory that ShowSetupWindow uses to get the setup dialog it shows.
        /// </summary>
        internal readonly IUiFactory Ui;
        /// <summary>
        /// Used only in ShowSetupWindow. A failed download there is logged and does not stop the
        /// dialog from opening.
        /// </summary>
        private ICaKeyUpdator _caKeyUpdator;

        /// <summary>
        /// ShowSetupWindow replaces this model as a whole, so every other method works on whichever
        /// model was assigned last.
        /// </summary>
        internal ModelDeviceSetup SetupModel { get; set; }

        /// <summary>
        /// This is the key of the null entry in every device list, the name saved when no device is
        /// chosen, and the fallback for OriginalDeviceName.
        /// </summary>
        internal string NoDeviceConfigured = "No Device Configured";
        /// <summary>
        /// This is the placeholder key returned when no Bluetooth device matches. ValidateSettings
        /// compares against the same text as a literal, so the two have to change together.
        /// </summary>
        internal string NoBluetoothDeviceFound = "No Device Found";

        /// <summary>
        /// The empty model means methods that read SetupModel before ShowSetupWindow runs do not
        /// dereference null.
        /// </summary>
        internal DeviceSetup(IUiFactory ui, ICaKeyUpdator caKeyUpdator) {
            _caKeyUpdator = caKeyUpdator;
            Ui = ui;
            SetupModel = new ModelDeviceSetup();
        }

        internal void ShowSetupWindow(string title, params Features[] filters) {
            // A new model is built on each call, with the device list filtered by the given
            // features. Any device chosen earlier is therefore dropped.
            SetupModel = new ModelDeviceSetup {
                Devices = GetDeviceList(filters),
                CommPorts = GetCommPorts(),
                UiTitle = title
            };

            var error = "";
            // A failed CA key download is only logged, and the dialog opens anyway.
            if (!_caKeyUpdator.DownloadKeyFromGateway(ref error, false))
                Helper.Utility.Log.LogStatus(string.Format("Could not download CAKey file from the gateway\r\n\r\n{0}", error));

            // This has to follow the model assignment, because it writes into the new model and
            // checks the name against the new device list.
            GetConfiguredDevice();
            Ui.ReturnPinPadSetup().ShowDialog();
        }

        /// <summary>
        /// Returns false only when validation fails. Once RunTest runs, the result is true whether
        /// or not the device test passed, since RunTest reports its outcome in a message box.
        /// </summary>
        internal bool RunSetupTest() {
            if (SetupModel.Ppd != null)
                SetupModel.Ppd.ClearDeviceCache();

            if (!ValidateSettings())
                return false;

            RunTest();
            return true;       
        }

        /// <summary>
        /// Loads every form and slide to the chosen device after the user confirms. The order is
        /// save settings, Init, validate, lock the slide show, load, then Init again and show the
        /// logo. Cleanup happens in finally.
        /// </summary>
        internal void LoadForms() {
            try {
                if (SetupModel.Ppd != null)
                    SetupModel.Ppd.ClearDeviceCache();

                if (Utility.GenerateMessageBox("Loading all forms to the device may take several minutes.    Continue?", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.YesNo) == CrossPlatformDialogResults.Yes) {
                    // Settings are stored before the device is initialized. The save result is not
                    // checked.
                    SaveSettings();

                    if (SetupModel.Ppd.Init() != ResponseCodes.Success) {
                        Utility.GenerateMessageBox("Unable to Initialize device", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Error, CrossPlatformMessageBoxButtons.Ok);
                        return;
                    }

                    // A failed validation returns with no message from this method.
                    if (SetupModel.Ppd.ValidateDevice(true, false, false) != ResponseCodes.Success)
                        return;

                    // The slide show stays locked while slides load, and the finally block unlocks
                    // it.
                    SetupModel.Ppd.LockSlideShow();
                    if (SetupModel.Ppd.LoadSlides() == ResponseCodes.Success) {
                        // After a successful load the device is initialized again and the logo
                        // shown. Neither return code affects the success message.
                        SetupModel.Ppd.Init();
                        SetupModel.Ppd.ShowLogo();
                        Utility.GenerateMessageBox("All forms loaded successfully", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                    }
                    else {
                        Utility.GenerateMessageBox("Failed to load images", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                    }
                }
            }
            catch {
                // Any exception in the block ends up here with one generic message. The finally
                // block still unlocks and closes the device.
                Utility.GenerateMessageBox("Error loading images to device.", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
            }
            finally {
                // The finally block also runs after the early returns above and after the user
                // answers No, with or without a device.
                SetupModel.Ppd?.UnlockSlideShow();
                SetupModel.Ppd?.Close();
            }
        }

        /// <summary>
        /// Follows the same shape as LoadForms, but replaces only the logo and skips the
        /// ValidateDevice step.
        /// </summary>
        internal void EditLogo() {
            try {
                if (SetupModel.Ppd != null)
                    SetupModel.Ppd.ClearDeviceCache();

                if (Utility.GenerateMessageBox("This will replace the current logo on the device.    Continue?", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.YesNo) == CrossPlatformDialogResults.Yes) {
                    SaveSettings();

                    if (SetupModel.Ppd.Init() != ResponseCodes.Success) {
                        Utility.GenerateMessageBox("Unable to initialize device", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Error, CrossPlatformMessageBoxButtons.Ok);
                        return;
                    }

                    SetupModel.Ppd.LockSlideShow();

                    if (SetupModel.Ppd.UpdateLogo() == ResponseCodes.Success) {
                        // After a successful logo update the device is initialized again and the
                        // logo shown. The message does not depend on these two calls.
                        SetupModel.Ppd.Init();
                        SetupModel.Ppd.ShowLogo();
                        Utility.GenerateMessageBox("Logo updated successfully", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                    }
                    else {
                        Utility.GenerateMessageBox("Failed to load new logo", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                    }
                }
            }
            catch {
                Utility.GenerateMessageBox("Error loading new logo to device.", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
            }
            finally {
                // Runs on every exit, including a declined prompt, so the slide show is always
                // unlocked and any device closed.
                SetupModel.Ppd?.UnlockSlideShow();
                SetupModel.Ppd?.Close();
            }
        }

        /// <summary>
        /// Opens the slide show editor after the chosen device passes validation. A failed
        /// validation returns quietly.
        /// </summary>
        internal void SlideShow() {
            if (SetupModel.Ppd != null)
                SetupModel.Ppd.ClearDeviceCache();

            if (SetupModel.Ppd.ValidateDevice(true, false, true) != ResponseCodes.Success)
                return;

            // A new slide show model is set before the editor opens, so the editor starts from
            // empty settings and not from a previous session.
            SetupModel.SlideShowSetup = new ModelDeviceSlideShowSetup();
            DeviceAccessor.DeviceSlideShowSetup.ShowSlideShowSetup();
        }

        /// <summary>
        /// Handles OK on the dialog. It validates the input, snapshots the stored values of the
        /// originally configured device, saves, and then checks the device in stages: validation,
        /// language, firmware, forms and EMV. Any stage that fails restores the snapshot and
        /// returns false, so closing only succeeds when every supported stage passes.
        /// </summary>
        internal bool AcceptClose() {
            if (SetupModel.Ppd != null)
                SetupModel.Ppd.ClearDeviceCache();

            if (!ValidateSettings())
                return false;

            // This stays empty when no device is chosen. In that case no revert is reached,
            // because only the device block can make success false.
            var originalDeviceValues = new Dictionary<string, object>();

            // The snapshot is keyed by OriginalDeviceName, the device configured when the dialog
            // opened, not by the device now chosen.
            if (SetupModel.Ppd != null)
                PinPadDevice2.DeviceSettingRepository.LoadDeviceValues(SetupModel.OriginalDeviceName, out originalDeviceValues);

            // A failed save returns before the device is touched, so nothing needs reverting.
            if (!SaveSettings()) {
                Utility.GenerateMessageBox("Error saving device settings to registry.", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                return false;
            }

            var success = true;

            if (SetupModel.Ppd != null) {
                if (SetupModel.Ppd.ValidateDevice(true, true, true) != ResponseCodes.Success) {
                    RevertSavedSettings(originalDeviceValues);
                    SetupModel.Ppd.Close();
                    return false;
                }

                if (SetupModel.Ppd.SupportsFeature(Features.LanguageSelection)) {
                    Languages language;
                    // The parse is case-sensitive. If the stored text fails to parse, for example
                    // "english" against English, language becomes the Languages value 0.
                    Enum.TryParse(SetupModel.Ppd.MyDeviceSettings.DefaultCanadianLanguage, false, out language);

                    // A failure reverts the saved settings and closes the device, as a failed
                    // validation does.
                    if (SetupModel.Ppd.SetCanadianLanguage(language) != ResponseCodes.Success) {
                        RevertSavedSettings(originalDeviceValues);
                        SetupModel.Ppd.Close();
                        return false;
                    }
                }

                // Close the device before validating Updates or Forms
                SetupModel.Ppd.Close();

                if (SetupModel.Ppd.SupportsFeature(Features.DeviceUpdate)) {
                    bool required, reboot;

                    // A separate PinPadDevice2 does the firmware checks, after the chosen device
                    // has been closed above.
                    var peripheral = new PinPadDevice2();
                    peripheral.Close();
                    peripheral.SilentInit();
                    // The routine check decides whether the device must be updated or downgraded
                    // before setup can finish.
                    var firmwareValid = peripheral.PerformDeviceUpdateRoutineCheck(true);
                    peripheral.Close();

                    // An update-required result reverts and fails with no message here. Only the
                    // downgrade case below shows one.
                    if (firmwareValid == ResponseCodes.DeviceUpdateRequired)
                    {
                        RevertSavedSettings(originalDeviceValues);
                        return false;
                    }

                    if(firmwareValid == ResponseCodes.DeviceDowngradeRequired)
                    {
                        ShowDeviceDowngradeErrorMessage();
                        RevertSavedSettings(originalDeviceValues);
                        return false;
                    }

                    // The peripheral is initialized a second time because it was closed after the
                    // routine check.
                    peripheral.SilentInit();
                    if (peripheral.CheckForDeviceUpdate(out required, out reboot) != ResponseCodes.Success)
                        success = ShowMessageAndReturnFalse("Unable to initialize device");
                    peripheral.Close();

                    // Only reboot is acted on here. The required flag from this check is not read
                    // in this method.
                    if (reboot) {
                        RevertSavedSettings(originalDeviceValues);
                        return ShowMessageAndReturnFalse("Unable to apply update to device");
                    }
                }

                if (SetupModel.Ppd.SupportsFeature(Features.FormVersioning)) {
                    // Form and EMV checks run only for devices that declare those features. Each
                    // failure reverts and shows its own message.
                    if (SetupModel.Ppd.VerifyDeviceForms() != ResponseCodes.Success) {
                        RevertSavedSettings(originalDeviceValues);
                        return ShowMessageAndReturnFalse("Unable to apply forms to device");
                    }
                }

                if (SetupModel.Ppd.SupportsFeature(Features.Emv)) {
                    if (SetupModel.Ppd.VerifyEmvCapkSettings() != ResponseCodes.Success) {
                        RevertSavedSettings(originalDeviceValues);
                        return ShowMessageAndReturnFalse("Unable to apply EMV settings to device");
                    }
                }

                SetupModel.Ppd.Close();
            }

            // The cache is cleared again after the device work, before the deferred failure from
            // the update check is handled.
            if (SetupModel.Ppd != null)
                SetupModel.Ppd.ClearDeviceCache();

       
            // This catches the one failure that was recorded and not returned at once: the update
            // check failing to run.
            if (!success) {
                RevertSavedSettings(originalDeviceValues);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Puts OriginalDeviceName back as the configured device and writes the snapshot under that
        /// name. The results of both writes are ignored.
        /// </summary>
        private void RevertSavedSettings(Dictionary<string, object> originalDeviceValues) {
            PinPadDevice2.DeviceSettingRepository.SaveConfiguredDeviceName(SetupModel.OriginalDeviceName);
            PinPadDevice2.DeviceSettingRepository.SaveDeviceValues(SetupModel.OriginalDeviceName, originalDeviceValues);
        }

        /// <summary>
        /// Writes nothing to the repository. It only clears the cache and closes the chosen device.
        /// </summary>
        internal void CancelClose() {
            if (SetupModel.Ppd != null)
                SetupModel.Ppd.ClearDeviceCache();

            if (SetupModel.Ppd != null)
                SetupModel.Ppd.Close();
        }

        /// <summary>
        /// Pushes configuration to the device through a fresh PinPadDevice2, using the edited
        /// settings only for the duration of the load.
        /// </summary>
        internal void LoadSettings() {
            try {
                if (SetupModel.Ppd != null)
                    SetupModel.Ppd.ClearDeviceCache();

                if (Utility.GenerateMessageBox("Loading settings to the device may take several minutes.    Continue?", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.YesNo) == CrossPlatformDialogResults.Yes) {
                    // The null check comes after the confirmation prompt here, so the user is
                    // asked before being told that no device is chosen.
                    if (SetupModel.Ppd == null) {
                        Utility.GenerateMessageBox("No device selected", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                        return;
                    }

                    // The chosen device is closed before the new PinPadDevice2 is initialized.
                    SetupModel.Ppd.Close();

                    Dictionary<string, object> originalDeviceValues;
                    // The snapshot is keyed by the chosen device's own name, while the configured
                    // name below reverts to OriginalDeviceName.
                    PinPadDevice2.DeviceSettingRepository.LoadDeviceValues(SetupModel.Ppd.MyDeviceName, out originalDeviceValues);

                    SaveSettings();

                    var pinpad = new PinPadDevice2();
                    if (pinpad.Init() != ResponseCodes.Success) {
                        Utility.GenerateMessageBox("Unable to initialize device", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                        PinPadDevice2.DeviceSettingRepository.SaveConfiguredDeviceName(SetupModel.OriginalDeviceName);
                        PinPadDevice2.DeviceSettingRepository.SaveDeviceValues(SetupModel.Ppd.MyDeviceName, originalDeviceValues);
                        return;
                    }

                    // The EMV configuration goes through the new pinpad, which is closed before
                    // the result is reported.
                    var response = pinpad.EmvConfigureDevice();
                    pinpad.Close();

                    if (response == ResponseCodes.Success)
                        Utility.GenerateMessageBox("Successfully loaded settings to device.", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                    else
                        Utility.GenerateMessageBox("Failed to load settings to device:  " + PinPadBaseClass.GetResponseMessage(response), SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);

                    // The configured name and values are restored whatever the load result was, and
                    // after a failed Init.
                    PinPadDevice2.DeviceSettingRepository.SaveConfiguredDeviceName(SetupModel.OriginalDeviceName);
                    PinPadDevice2.DeviceSettingRepository.SaveDeviceValues(SetupModel.Ppd.MyDeviceName, originalDeviceValues);
                }
            }
            catch (Exception) {
                Utility.GenerateMessageBox("Error loading settings to device.", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
            }
        }

        /// <summary>
        /// Handles the update button. It saves the edited settings, then calls the overload with
        /// false so the user is asked before an update is applied. The result is not used.
        /// </summary>
        internal void DeviceUpdate() {
            if (SetupModel.Ppd != null)
                SetupModel.Ppd.ClearDeviceCache();

            SaveSettings();
            this.DeviceUpdate(false);
        }

        /// <summary>
        /// Example: choosing the NoDeviceConfigured entry, or any key missing from Devices, sets
        /// Ppd to null, empties CommTypes and returns false. A catalogue device returns true and
        /// fills CommTypes from its features.
        /// </summary>
        internal bool SetSelectedDevice(string selectedId) {
            var hideSetup = false;

            if (SetupModel.Devices.ContainsKey(selectedId) && selectedId != NoDeviceConfigured) {
                SetupModel.Ppd = SetupModel.Devices[selectedId];                
                GetCommTypes();
                hideSetup = true;
            }
            else {
                SetupModel.Ppd = null;
                SetupModel.CommTypes.Clear();
            }

            return hideSetup;
        }

        /// <summary>
        /// Returns true when nothing needs to be entered. Otherwise it returns false after showing
        /// the first missing or invalid field, checked in this order: comm type, COM port, IP port,
        /// IP address, Bluetooth serial, TID, then Credit MID.
        /// </summary>
        internal bool ValidateSettings() {
            if (SetupModel.Ppd == null)
                return true;

            // This is a substring test, so any device name containing the text skips every check
            // below.
            if (SetupModel.Ppd.MyDeviceName.Contains("VirtualDevice"))
                return true;

            // A comm type is required only when the device offers more than one. With a single
            // option the field may stay empty.
            if (SetupModel.CommTypes.Count > 1 && string.IsNullOrWhiteSpace(SetupModel.Ppd.MyDeviceSettings.CommType))
                return ShowMessageAndReturnFalse("You must choose a Communication Type before proceeding.");

            // This reads the model's CommPort, while SaveSettings stores the device settings'
            // CommPort.
            if (SetupModel.Ppd.SupportsFeature(Features.CommMethodSerial) && string.IsNullOrWhiteSpace(SetupModel.CommPort))
                return ShowMessageAndReturnFalse("You must choose a COM Port before proceeding.");

            if (SetupModel.Ppd.SupportsFeature(Features.CommMethodTcpIp)) {
                // -1 and 0 are both treated as no port entered.
                if (SetupModel.Ppd.MyDeviceSettings.IpPort == -1 || SetupModel.Ppd.MyDeviceSettings.IpPort == 0)
                    return ShowMessageAndReturnFalse("You must enter an IP Port before proceeding.");

                if (string.IsNullOrWhiteSpace(SetupModel.Ppd.MyDeviceSettings.IpAddress))
                    return ShowMessageAndReturnFalse("You must enter an IP Address before proceeding.");

                var regex = @"^([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])$";
                var match = Regex.IsMatch(SetupModel.Ppd.MyDeviceSettings.IpAddress.Trim(), regex);
                if (!match)
                    return ShowMessageAndReturnFalse("The IP Address that you have entered is not valid.");
            }

            if (SetupModel.Ppd.SupportsFeature(Features.IcmpDeviceSerialNumber)) {
                // The placeholder text from the Bluetooth list counts as no device, the same as a
                // blank value.
                if (string.IsNullOrWhiteSpace(SetupModel.Ppd.MyDeviceSettings.BluetoothDeviceSerialNumber) || SetupModel.Ppd.MyDeviceSettings.BluetoothDeviceSerialNumber == "No Device Found")
                    return ShowMessageAndReturnFalse("Bluetooth Device Not Found - Please verify device has been paired.");
            }

            if (SetupModel.Ppd.SupportsFeature(Features.DeviceMid) && string.IsNullOrWhiteSpace(SetupModel.Ppd.MyDeviceSettings.Mid)) {
                // The prompt says EMV or Debit depending on the model reached through
                // DeviceAccessor, not through this instance.
                var msgText = DeviceAccessor.DeviceSetup.SetupModel.IsUsEmvDevice ? "EMV" : "Debit";
                return ShowMessageAndReturnFalse(string.Format("You must enter a {0} TID before proceeding.", msgText));
            }

            // A Credit MID is demanded only for devices that are not US EMV.
            if (SetupModel.Ppd.SupportsFeature(Features.DeviceCreditMid) && !SetupModel.IsUsEmvDevice && string.IsNullOrWhiteSpace(SetupModel.Ppd.MyDeviceSettings.CreditMid))
                return ShowMessageAndReturnFalse("You must enter a Credit MID before proceeding."); 

            return true;
        }

        /// <summary>
        /// Runs the device test with the edited settings applied temporarily. It snapshots the
        /// configured name and the values stored under OriginalDeviceName, saves, tests through a
        /// new PinPadDevice2, and then restores both whatever the result.
        /// </summary>
        internal void RunTest() {
            if (SetupModel.Ppd == null) {
                ShowMessageAndReturnFalse("No device selected");
                return;
            }

            if (SetupModel.Ppd != null)
                SetupModel.Ppd.ClearDeviceCache();

            SetupModel.Ppd.Close();

            Dictionary<string, object> originalDeviceValues;
            string origionalConfiguredDeviceName;

            var deviceKey = SetupModel.OriginalDeviceName;

            // If the stored name cannot be loaded, the placeholder is what gets restored
            // afterwards.
            if (PinPadDevice2.DeviceSettingRepository.LoadConfiguredDeviceName(out origionalConfiguredDeviceName) != DeviceStorageResponse.Success)
                origionalConfiguredDeviceName = NoDeviceConfigured;

            PinPadDevice2.DeviceSettingRepository.LoadDeviceValues(deviceKey, out originalDeviceValues);

            SaveSettings();

            var pinpad = new PinPadDevice2();
            if (pinpad.Init() != ResponseCodes.Success) {
                ShowMessageAndReturnFalse("Unable to initialize device");
                // A failed Init still restores the snapshot before returning, so the edited
                // settings do not stay saved.
                PinPadDevice2.DeviceSettingRepository.SaveConfiguredDeviceName(origionalConfiguredDeviceName);
                PinPadDevice2.DeviceSettingRepository.SaveDeviceValues(deviceKey, originalDeviceValues);
                return;
            }

            var response = pinpad.TestDevice();
            pinpad.Close();

            if (response == ResponseCodes.Success)
                Utility.GenerateMessageBox("The test was successful", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
            else
                Utility.GenerateMessageBox("The test was unsuccessful:  " + PinPadBaseClass.GetResponseMessage(response), SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);

            // Unlike AcceptClose, this restores the name read from storage and not
            // OriginalDeviceName.
            PinPadDevice2.DeviceSettingRepository.SaveConfiguredDeviceName(origionalConfiguredDeviceName);
            PinPadDevice2.DeviceSettingRepository.SaveDeviceValues(deviceKey, originalDeviceValues);

            // Reinitialize and close VeriFone 1000 devices.
            if (SetupModel.Ppd.MyDeviceName == "VeriFone PINPad 1000") {
                pinpad.Init();
                pinpad.Close();
            }
        }

        /// <summary>
        /// Persists the dialog's choices. It saves the configured device name first, then one
        /// dictionary of values holding only the keys the device's features call for. It returns
        /// false if any write fails.
        /// </summary>
        internal bool SaveSettings() {
            var hardware = SetupModel.Ppd == null ? NoDeviceConfigured : SetupModel.Ppd.MyDeviceName;
            if (PinPadDevice2.DeviceSettingRepository.SaveConfiguredDeviceName(hardware) != DeviceStorageResponse.Success)
                return false;

            // With no device chosen, only the placeholder name is saved and the result is true.
            if (SetupModel.Ppd == null)
                return true;

            var settings = new Dictionary<string, object>();

            // The comm type is stored only when there was a real choice, matching the rule in
            // ValidateSettings.
            if (SetupModel.CommTypes.Count > 1)
                settings.Add("COM Type", SetupModel.Ppd.MyDeviceSettings.CommType);

            if (SetupModel.Ppd.SupportsFeature(Features.CommMethodSerial) || SetupModel.Ppd.SupportsFeature(Features.IcmpDeviceSerialNumber)) {
                if (SetupModel.Ppd.IsLegacyDevice())
                    settings.Add("COM Port", SetupModel.Ppd.MyDeviceSettings.CommPort.Replace("COM", ""));
                else 
                    settings.Add("COM Port", SetupModel.Ppd.MyDeviceSettings.CommPort);
            }

            if (SetupModel.Ppd.SupportsFeature(Features.CommMethodTcpIp)) {
                settings.Add("IP Address", SetupModel.Ppd.MyDeviceSettings.IpAddress);
                // The port is stored as uint. Under C#'s default unchecked conversion a value of
                // -1 becomes 4294967295.
                settings.Add("IP Port", (uint)SetupModel.Ppd.MyDeviceSettings.IpPort);
            }

            if (SetupModel.Ppd.SupportsFeature(Features.DeviceMid))
                settings.Add("MID", SetupModel.Ppd.MyDeviceSettings.Mid);

            if (SetupModel.Ppd.SupportsFeature(Features.DeviceCreditMid))
                settings.Add("CreditMid", SetupModel.Ppd.MyDeviceSettings.CreditMid);

            if (SetupModel.Ppd.SupportsFeature(Features.DefaultMessage))
                settings.Add("Default Message", SetupModel.Ppd.MyDeviceSettings.DefaultMessage);

            if (SetupModel.Ppd.SupportsFeature(Features.IcmpDeviceSerialNumber)) {
                settings.Add("Bluetooth Device SerialNumber", SetupModel.Ppd.MyDeviceSettings.BluetoothDeviceSerialNumber);
                settings.Add("Battery Notifications Enabled", SetupModel.Ppd.MyDeviceSettings.BatteryNotificationsEnabled);
            }

            if (SetupModel.Ppd.SupportsFeature(Features.ScheduledUpdates))
                settings.Add("Scheduled Device Update Time", SetupModel.Ppd.MyDeviceSettings.ScheduledDeviceUpdateTime);

            // The language is stored only when all three features are present.
            if (SetupModel.Ppd.SupportsFeature(Features.RcmDevices) && SetupModel.Ppd.SupportsFeature(Features.CountryCanada) && SetupModel.Ppd.SupportsFeature(Features.Emv))
                settings.Add("Default Canadian Language", SetupModel.Ppd.MyDeviceSettings.DefaultCanadianLanguage);

            // The && means storage is written only after SetValues succeeds, and a false from
            // either call makes the save fail.
            return SetupModel.Ppd.MyDeviceSettings.SetValues(settings) && SetupModel.Ppd.MyDeviceSettings.WriteChangesToStorage();
        }

        /// <summary>
        /// Always returns false, so validation steps can show a message and fail in a single return
        /// statement.
        /// </summary>
        internal bool ShowMessageAndReturnFalse(string msg) {
            Utility.GenerateMessageBox(msg, SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
            return false;
        }

        /// <summary>
        /// Maps each display name to a new device instance, so every call, and so every opening of
        /// the dialog, gets fresh device objects.
        /// </summary>
        internal Dictionary<string, PinPadBaseClass> GetDeviceList(params Features[] filters) {
            var availableDevices = new Dictionary<string, PinPadBaseClass> {
                {"Ingenico iPP320 (US EMV)", new RbaIpp320UsEmv()},
                {"Ingenico iSC250 (US EMV)", new RbaIsc250UsEmv()},
                {"Ingenico iSC480 (US EMV)", new RbaIsc480UsEmv()},
                {"Ingenico iUC285 (US EMV)", new RbaIuc285UsEmv()},
                {"Ingenico iCMP Bluetooth (US EMV)", new RbaIcmp122UsEmv()},
                {"Ingenico iPP320 (Canadian EMV)", new Ipp320CaEmv()},
                {"Ingenico iPP320 (Canadian EMV Contactless)", new RbaIpp320CaEmv()},
                {"MagTek DynaPro SC", new Devices.Usb.Magtek.Dynapro.Dynapro()},
                {"Ingenico iPP320", new RbaIpp320()},
                {"Ingenico iSC250", new RbaIsc250()},
                {"Ingenico iSC480", new RbaIsc480()},
                {"Back Office (US)", new Devices.BackOffice.BackOfficeUs()},
                {"Back Office (Canada)", new Devices.BackOffice.BackOfficeCa()},
                {"VeriFone SC 5000 (Canadian Debit)", new VerifoneSc5000()},
                {"VeriFone Mx 830", new VerifoneMx830()},
                {"VeriFone Mx 850", new VerifoneMx850()},
                {"VeriFone Mx 860", new VerifoneMx860()},
                {"VeriFone Mx 870", new VerifoneMx870()},
                {"VeriFone Mx 880", new VerifoneMx880()},
                {"VeriFone Vx 810 (Canadian Debit)", new Vx810CaDebit()},
                {"HHP TT8500", new HhpTt8500()},
                {"HHP TT8501", new HhpTt8501()},
                {"HHP TT8810", new HhpTt8810()},
                {"WelchAllyn HHP 3100", new HhpTt3101()},
                {"MagTek IPAD SC", new Devices.Usb.Magtek.Ipad.Ipad()},
                {"VeriFone PINPad 1000", new PinPad1000()}
            };

            // The virtual device is listed only in this mode. ValidateSettings skips every check
            // for it.
            if (Mode.isDebugSecure)
                availableDevices.Add("VirtualDevice", new Devices.Virtual.VirtualDevice());

            // The placeholder entry, with a null device, is always first and is never filtered
            // out.
            var devices = new Dictionary<string, PinPadBaseClass> {
                {NoDeviceConfigured, null}
            };

            // The filters act as any-of. With filters Emv and CommMethodTcpIp, a device supporting
            // only TCP/IP is kept. With no filters, every device is kept.
            if (filters.Length == 0)
                foreach (var pair in availableDevices)
                    devices.Add(pair.Key, pair.Value);
            else {
                foreach (var pair in availableDevices) {
                    var valid = false;

                    foreach (var filter in filters)
                        if (pair.Value.SupportsFeature(filter))
                            valid = true;

                    if (valid)
                        devices.Add(pair.Key, pair.Value);
                }
            }

            return devices;
        }

        internal Dictionary<string, string> GetCommPorts() {
            return Utility.GetCrossPlatformDevicePort();
        }
        

        /// <summary>
        /// Sets ConfiguredDeviceKey from storage and derives OriginalDeviceName from it. For
        /// example, a stored name found in Devices becomes OriginalDeviceName. A stored name
        /// missing from the filtered list, or an invalid value, gives the placeholder. A load that
        /// fails another way, with a listed key, leaves OriginalDeviceName unchanged.
        /// </summary>
        internal void GetConfiguredDevice()
        {
            DeviceStorageResponse result = PinPadDevice2.DeviceSettingRepository.LoadConfiguredDeviceName(out SetupModel.ConfiguredDeviceKey);

            if (result == DeviceStorageResponse.Success)
            {
                SetupModel.OriginalDeviceName = SetupModel.ConfiguredDeviceKey;
            }
            // The null test comes first because Dictionary.ContainsKey throws on a null key.
            if (SetupModel.ConfiguredDeviceKey == null || result == DeviceStorageResponse.InvalidValue || !SetupModel.Devices.ContainsKey(SetupModel.ConfiguredDeviceKey)) {
                SetupModel.OriginalDeviceName = NoDeviceConfigured;
            }
        }

        /// <summary>
        /// Rebuilds the comm type choices from the chosen device's features, in the order Serial,
        /// USB, TCP/IP. Key and display text are the same. The count drives the more-than-one
        /// checks in ValidateSettings and SaveSettings.
        /// </summary>
        internal void GetCommTypes() {
            SetupModel.CommTypes.Clear();

            if (SetupModel.Ppd == null)
                return;

            if (SetupModel.Ppd.SupportsFeature(Features.CommMethodSerial))
                SetupModel.CommTypes.Add("Serial", "Serial");

            if (SetupModel.Ppd.SupportsFeature(Features.CommMethodUsb))
                SetupModel.CommTypes.Add("USB", "USB");

            if (SetupModel.Ppd.SupportsFeature(Features.CommMethodTcpIp))
                SetupModel.CommTypes.Add("TCP/IP", "TCP/IP");
        }

        /// <summary>
        /// Validates the chosen device, saves settings, and opens a new PinPadDevice2 to look for
        /// and apply an update. previouslyAcknowledged skips the confirmation prompt. It returns
        /// true only when the flow reaches the end without an early return, including when the user
        /// declines the update.
        /// </summary>
        internal bool DeviceUpdate(bool previouslyAcknowledged) {
            PinPadDevice2 pinpad = null;
            try {
                if (SetupModel.Ppd == null) {
                    Utility.GenerateMessageBox("No device selected", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                    return false;
                }

                var response = SetupModel.Ppd.ValidateDevice(true, true, true);
                if (response != ResponseCodes.Success)
                    return false;

                SetupModel.Ppd.Close();

                Dictionary<string, object> originalDeviceValues;
                // These values are written back only on the successful path at the end. The
                // configured device name is not restored here.
                PinPadDevice2.DeviceSettingRepository.LoadDeviceValues(SetupModel.Ppd.MyDeviceName, out originalDeviceValues);

                SaveSettings();

                pinpad = new PinPadDevice2();
                var initResponse = pinpad.Init();
                                
                // An update-required result returns false with no message from this method.
                if (initResponse == ResponseCodes.DeviceUpdateRequired)
                    return false;

                if(initResponse == ResponseCodes.DeviceDowngradeRequired)
                {
                    ShowDeviceDowngradeErrorMessage();
                    return false;
                }

                if (initResponse != ResponseCodes.Success) {
                    Utility.GenerateMessageBox("Unable to initialize device", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                    return false;
                }

                bool required, reboot;
                response = pinpad.CheckForDeviceUpdate(out required, out reboot);
                if (response != ResponseCodes.Success) {
                    DeviceUpdateHelper.DisplayResults(false, pinpad.GetResultMessage(response));
                    return false;
                }

                // No available update counts as false, so callers that pass true also get false in
                // this case.
                if (!required) {
                    Utility.GenerateMessageBox("There are no updates available for this device", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                    return false;
                }

                // If the user declines, control skips to restoring the values and returns true.
                if (previouslyAcknowledged || DeviceUpdateHelper.GenericOptionalPrompt() == CrossPlatformDialogResults.Yes) {
                    response = pinpad.DeviceUpdate();
                    if (response != ResponseCodes.Success) {
                        DeviceUpdateHelper.DisplayResults(false, pinpad.GetResultMessage(response));
                        return false;
                    }

                    // The second check confirms the update took. A device that still reports an
                    // update as required is treated as a failed load.
                    response = pinpad.CheckForDeviceUpdate(out required, out reboot);
                    if (required) {
                        Utility.GenerateMessageBox("Error loading update to device. Update Not applied", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                        return false;
                    }
                    DeviceUpdateHelper.DisplayResults(response == ResponseCodes.Success, pinpad.GetResultMessage(response));
                    if (response != ResponseCodes.Success)
                        return false;
                }
                PinPadDevice2.DeviceSettingRepository.SaveDeviceValues(SetupModel.Ppd.MyDeviceName, originalDeviceValues);
            }
            catch (Exception) {
                Utility.GenerateMessageBox("Error loading update to device.", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                return false;
            }
            finally {
                // The new pinpad is closed on every exit, but the chosen device is not reopened.
                if (pinpad != null)
                    pinpad.Close();
            }

            return true;
        }

        /// <summary>
        /// Applies an update the user must take, with no prompt. It returns true only if the update
        /// flow succeeds and the chosen device then reports no update required.
        /// </summary>
        internal bool PromptForRequiredUpdate() {
            SaveSettings();

            if (DeviceUpdate(true)) {
                bool required, reboot;
                // The follow-up check goes through the chosen device object, not the PinPadDevice2
                // that applied the update.
                SetupModel.Ppd.CheckForDeviceUpdate(out required, out reboot);

                if (!required)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Declining returns true, so setup can go on. Accepting returns the update result, which
        /// is false when no update turns out to be available.
        /// </summary>
        internal bool PromptForAvailableUpdate() {
            if (DeviceUpdateHelper.GenericOptionalPrompt() == CrossPlatformDialogResults.Yes) {
                SaveSettings();
                return DeviceUpdate(true);
            }

            return true;
        }

        /// <summary>
        /// Maps Bluetooth device names starting with the given prefix, upper-cased, to their COM
        /// ports. If the lookup throws, the error is logged and shown, the list stays empty, and
        /// the placeholder entry with an empty port is returned.
        /// </summary>
        internal Dictionary<string, string> GetBluetoothDevicesStartsWith(string deviceNameStartsWith) {
            List<BluetoothDevice> bluetoothDevices = new List<BluetoothDevice>();
            var bluetoothDevicesToLoad = new Dictionary<string, string>();

            try {
                bluetoothDevices = new BluetoothUtilities().GetBluetoothDevicesUsingWmi(deviceNameStartsWith.ToUpper());
            }
            catch (Exception e) {
                Helper.Utility.Log.LogStatus("Could not load bluetooth devices:\r\n" + e.Message);
                Utility.GenerateMessageBox("Error loading " + deviceNameStartsWith + " devices.", SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
            }

            if (bluetoothDevices.Count < 1) {
                bluetoothDevicesToLoad.Add(NoBluetoothDeviceFound, string.Empty);
                return bluetoothDevicesToLoad;
            }

            foreach (var d in bluetoothDevices) {
                bluetoothDevicesToLoad.Add(d.DeviceName, d.ComPort);
            }

            return bluetoothDevicesToLoad;
        }

        /// <summary>
        /// Keys are the enum names, so AcceptClose's case-sensitive Enum.TryParse can read a stored
        /// choice back.
        /// </summary>
        internal Dictionary<string, string> GetCanadianLanguages() {
            return new Dictionary<string, string> {
                {Languages.English.ToString(), "English"},
                {Languages.French.ToString(), "French"}
            };
        }

        /// <summary>
        /// Shows the supported firmware version next to the version the chosen device reports. The
        /// device version stays empty if the device call does not fill it.
        /// </summary>
        private void ShowDeviceDowngradeErrorMessage()
        {
            var deviceUpdater = new DeviceUpdateHelper();
            var DeviceMinimumRBAVersion = deviceUpdater.GetMinimumFirmwareVersion(SetupModel.Ppd.MyDeviceName);
            
            string deviceRBAVersion = String.Empty;
            SetupModel.Ppd.GetDeviceRBAVersion(out deviceRBAVersion);

            var msg = string.Format("Error loading update to device. Update not applied.\n\nCurrent device RBA version is higher than the supported version.\n\nSupported RBA Version: {0} Device RBA Version: {1}", DeviceMinimumRBAVersion, deviceRBAVersion);
            Utility.GenerateMessageBox(msg, SetupModel.UiTitle, CrossPlatformMessageBoxIcon.Error, CrossPlatformMessageBoxButtons.Ok);
            
        }

        /// <summary>
        /// Legacy actions pass straight to the chosen device. They do no cache clearing, saving,
        /// restoring or result handling, and they assume a device is chosen.
        /// </summary>
        internal void EditLogoLegacy() {
            SetupModel.Ppd.UpdateLogo();
        }

        internal void RunTestLegacy() {
            SetupModel.Ppd.TestDevice();
        }

        internal void LoadFormsLegacy() {
            SetupModel.Ppd.LoadSlides();
        }

        internal void SlideShowLegacy() {
            SetupModel.Ppd.UpdateSlideSettings();
        }

        /// <summary>
        /// Like the legacy actions above, this and LoadScript call the chosen device directly and
        /// ignore its result.
        /// </summary>
        internal void LogoTemplate() {
            SetupModel.Ppd.LogoTemplate();
        }
        internal void LoadScript() {
            SetupModel.Ppd.LoadScript();
        }
    }
}
