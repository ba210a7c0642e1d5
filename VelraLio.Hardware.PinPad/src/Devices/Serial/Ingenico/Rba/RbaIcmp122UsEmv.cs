/*
 * Drives an Ingenico iCMP 122 US EMV pin pad over Bluetooth by supplying device-specific values
 * and behavior on top of RbaBluetooth. The property overrides give fixed display sizes, prompt
 * text, reboot time and the minimum RBA version for the base class to read. GetPort finds the COM
 * port by matching the configured serial number against discovered Bluetooth devices, recording
 * the device address as it goes. DisplayFormWithCustomText and SetToIdlePrompt exchange RBA
 * messages with the device, and the idle path discards leftover replies so later reads do not pick
 * them up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities;
using Common.Utilities.CommonInterfaces;
using VelraLio.Hardware.PinPad.Interfaces;
using Common.Utilities.Logging;
using Common.Utilities.Security.Data;

namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba {
    /// <summary>
    /// Establishes an individual Ingenico iCMP 122 US EMV.
    /// </summary>
    internal class RbaIcmp122UsEmv : RbaBluetooth {
        internal const string DeviceName = "Ingenico iCMP Bluetooth (US EMV)";

        #region Propertied
        internal override string MyDeviceName {
            get {
                return DeviceName;
            }
        }

        internal override string DeviceFolderName {
            get {
                return DeviceName;
            }
        }

        /// <summary>
        /// This specifies what the minimum RBA version we need is to properly support this device.
        /// </summary>
        internal override string MinimumRbaVersion {
            get {
                // Kept in the four-character form ParseRBAVersionNumber expects; that method turns
                // it into 230026.
                return "230Q";
            }
        }

        /// <summary>
        /// The iCM122 Name
        /// </summary>
        internal override string IngenicoDeviceName {
            get {
                return "iCM122";
            }
        }

        /// <summary>
        /// The width of a column on the display.
        /// </summary>
        protected override int DisplayTextCollumnWidth {
            get {
                return 23;
            }
        }

        /// <summary>
        /// The number of rows available on the display.
        /// </summary>
        protected override int DisplayTextRowCount {
            get {
                return 10;
            }
        }

        /// <summary>
        /// The width of a column on the display for a custom yes/no form.
        /// </summary>
        protected override int YesNoTextCollumnWidth {
            get {
                return 23;
            }
        }

        protected override string PromptPinAmountMessage {
            get {
                return "Amount Due: $";
            }
        }

        protected override string LogoSize {
            get {
                return "";
            }
        }

        protected override int DeviceRebootTime {
            get {
                return 45000;
            }
        }
        #endregion

        #region Constructors
        internal RbaIcmp122UsEmv(ISerialPort commPort, ICommonIo io)
            : base(commPort, io) {
            InitFields();
        }

        public RbaIcmp122UsEmv(ISerialPort commPort)
            : base(commPort) {
            InitFields();
        }

        /// <summary>
        /// Chains to the single-port constructor with a null port, which already runs InitFields,
        /// so InitFields runs a second time here and sets the same two values again.
        /// </summary>
        public RbaIcmp122UsEmv()
            : this(null) {
            InitFields();
        }
        #endregion


        protected override void RbaRefreshSerialPort() {
            base.RbaRefreshSerialPort();
            // Set after the base refresh, so this timeout is the one left on the port once the
            // base class has configured it.
            ComPort.WriteTimeout = DeviceTimeout;
        }

        public override DeviceTypes GetDeviceType() {
            return DeviceTypes.ICMP122UsEmv;
        }

        public void InitFields() {
            // Both fields are inherited: this turns on a delay before the port is opened and sets
            // its length to 1000.
            CompPortOpenDelayNeeded = true;
            CompPortOpenDelay = 1000;
        }

        public override bool SupportsFeature(Features feature) {
            // Serial communication is reported as unsupported, while contactless, battery,
            // device-family and serial-number features are reported as supported; every other
            // feature is decided by the base class.
            switch (feature) {
                case Features.CommMethodSerial:
                    return false;
                case Features.ContactlessEnabled:
                    return true;
                case Features.BatteryStatus:
                case Features.RcmDevices:
                case Features.IcmpDevices:
                case Features.BluetoothDevices:
                    return true;
                case Features.IcmpDeviceSerialNumber:
                    return true;
                default:
                    return base.SupportsFeature(feature);
            }
        }

        protected override List<string[]> GetManualSettingsList() {
            // Each entry is a two-element array of a setting identifier and the value to give it.
            List<string[]> returnValue = new List<string[]>();

            returnValue.Add(new string[] { "0007_0003", "1" }); //zero tip boolean 
            returnValue.Add(new string[] { "0007_0022", "1" }); //To change the control in Ingenico selections
            returnValue.Add(new string[] { "0007_0023", "2" }); //To hide the abort button on pin entry.
            returnValue.Add(new string[] { "0007_0028", "1" });
            returnValue.Add(new string[] { "0007_0029", "1" });
            returnValue.Add(new string[] { "0007_0031", "1" });
            returnValue.Add(new string[] { "0007_0047", "0" }); // The device will get the configuration over the air.
            returnValue.Add(new string[] { "0030_0001", "Offline.k3z" }); //Idle page Offline.k3z
            return returnValue;
        }

        protected override ResponseCodes DisplayFormWithCustomText(RbaForms rbaForm, string textToDisplay) {
            SensitiveString response = new SensitiveString();
            // Two steps: the 28.10 message carries the form's variable string followed by the
            // text, and its reply must begin with "28.2" before the form is shown with a 24
            // message.
            ResponseCodes messageStatus = SendMessageToDeviceAndGetResponse("28.10", RbaUtility.GetRbaVariableStringForForm(rbaForm) + textToDisplay, response, false, DeviceTimeout);
            if (messageStatus != ResponseCodes.Success) {
                return messageStatus;
            }
            if (!response.StartsWith("28.2")) {
                return ResponseCodes.Failure;
            }

            // The form name is followed by the U+001C separator character.
            messageStatus = SendMessageToDevice("24.", RbaUtility.GetRbaFormName(rbaForm) + "\u001C");
            if (messageStatus != ResponseCodes.Success) {
                return messageStatus;
            }
            bool commError;
            SensitiveString deviceResponse = WaitForMessage(100, out commError, false);
            // A blank or missing reply within the 100 wait counts as success, and the
            // communication-error flag is not checked; only a non-blank reply that does not begin
            // with "24.0" fails.
            if (!SensitiveString.IsNullOrWhitespace(deviceResponse) && !deviceResponse.StartsWith("24.0")) {
                return ResponseCodes.Failure;
            }
            return ResponseCodes.Success;
        }

        internal override bool SetToIdlePrompt(bool needToReset = true) {
            // When the prompt is suppressed, the header is set to "PLEASE WAIT" and true is
            // returned whatever SetVariable reports. Otherwise a failed header update drains
            // pending replies and returns false.
            string idleMessage = RbaEmv.FormatIdleMessage(DefaultMessageToDisplay);
            if (SuppressIdlePrompt) {
                SetVariable(RbaVariable.CustomLogoHeaderText, "PLEASE WAIT");
                return true;
            }
            ResponseCodes result = SetVariable(RbaVariable.CustomLogoHeaderText, idleMessage);
            if (result != ResponseCodes.Success) {
                ClearIncomingMessages();
                return false;
            }
            ClearIncomingMessages();
            if (needToReset) {
                // Only when needToReset is set is the device also taken offline; without it the
                // result is the successful header update, so the method returns true.
                result = BringDeviceOffline(false, 1000);
            }
            return result == ResponseCodes.Success;
        }

        private void ClearIncomingMessages() {
            bool commError;
            do {
                // Each pass waits up to 500 and throws the reply away; the loop ends only when a
                // read reports a communication error.
                WaitForMessage(500, out commError, false);
            } while (!commError);
        }

        public override ResponseCodes ShowLogo() {
            // Uses the idle prompt without taking the device offline and turns its true or false
            // into Success or Failure.
            if (!SetToIdlePrompt(false)) {
                return ResponseCodes.Failure;
            }
            return ResponseCodes.Success;
        }

        protected override string GetPort() {
            // Lists Bluetooth devices through WMI with the filter "icm" and takes the first whose
            // name contains the configured serial number.
            Common.Utilities.Utilities.BluetoothUtilities btu = new Common.Utilities.Utilities.BluetoothUtilities();
            foreach (Common.Utilities.Models.BluetoothDevice dev in btu.GetBluetoothDevicesUsingWmi("icm")) {
                if (dev.DeviceName.Contains(MyDeviceSettings.BluetoothDeviceSerialNumber)) {
                    DeviceBluetoothAddress = dev.DeviceAddress;
                    return dev.ComPort;
                }
            }
            // When no device matches, this text is returned in place of a port name.
            return "SERIAL NUMBER NOT FOUND";
        }
    }
}
