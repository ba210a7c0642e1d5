/*
 * Runs the PIN pad setup dialog, where the user picks a device, edits its connection and terminal
 * settings, and runs actions on the device. All state is shared through the static
 * DeviceSetup.SetupModel. The constructor binds the device and port lists, and Load selects the
 * saved device. Each later device change closes the previous Ppd, calls SetSelectedDevice and then
 * SetControls, which shows panels by feature flag and loads saved values into the controls. From
 * then on the change handlers copy each edit into Ppd.MyDeviceSettings, one control at a time.
 * Action buttons call DeviceSetup routines synchronously with the form disabled and behind a 100
 * ms click guard, and OK and Cancel finish through AcceptClose or CancelClose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static Common.Utilities.Utilities.CrossPlatformUtilities;
using DeviceDetector = VelraLio.Hardware.PinPad.Classes.DeviceDetector;
using static VelraLio.Hardware.PinPad.Classes.DeviceAccessor;
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.UI
{
    /// <summary>
    /// Controls only relay choices into DeviceSetup.SetupModel.Ppd.MyDeviceSettings. Whether the
    /// dialog saves or discards them is decided by DeviceSetup.AcceptClose and CancelClose.
    /// </summary>
    internal class FormSetup : Form
    {
        /// <summary>
        /// Button handlers ignore clicks that arrive within 100 ms of the last handler finishing.
        /// Each handler blocks the UI thread, so clicks made meanwhile queue up and would run the
        /// action again once it returns. Starting the clock at construction also drops clicks in
        /// the first 100 ms.
        /// </summary>
        private DateTime _lastButtonHandlerComplete = DateTime.Now;

        /// <summary>
        /// Builds the controls, gives the shared model the window handle and binds the device and
        /// port lists. No device settings are shown until a device is selected and SetControls
        /// runs.
        /// </summary>
        public FormSetup()
        {
            // InitializeComponent runs first because it creates the controls and attaches most
            // change handlers, so the bindings below already reach those handlers.
            InitializeComponent();
            // Reading Handle forces the window handle to be created, so the model gets a real
            // handle before any device is selected.
            DeviceSetup.SetupModel.Handle = Handle;
            // Both members name Key, so the shown text and SelectedValue are the same key string,
            // and that string is what SetSelectedDevice later receives.
            comboBox_Device.ValueMember = "Key";
            comboBox_Device.DisplayMember = "Key";
            // The display and value members are set before the DataSource, so the selection made
            // on binding already reports the key string. Binding a non-empty list selects its
            // first entry, which can raise SelectedValueChanged and load a device before Load
            // runs.
            comboBox_Device.DataSource = new BindingSource(DeviceSetup.SetupModel.Devices, null);
            // The port list shows each entry's Key but SelectedValue returns its Value, and that
            // Value is what the ports handler stores as CommPort.
            comboBox_Ports.ValueMember = "Value";
            comboBox_Ports.DisplayMember = "Key";
            // ToList copies CommPorts as it is at construction, so ports added to the model later
            // are not listed while this dialog is open.
            comboBox_Ports.DataSource = new BindingSource(DeviceSetup.SetupModel.CommPorts.ToList(), null);
        }
        
        /// <summary>
        /// Runs after the constructor's bindings, so it replaces whatever first entry the binding
        /// selected with the saved device or the no-device entry.
        /// </summary>
        private void FormSetupLoad(object sender, EventArgs e)
        {
            // Setting SelectedValue to a key not in the list leaves no selection and SelectedValue
            // null. An unknown saved key therefore falls through to NoDeviceConfigured below.
            if (DeviceSetup.SetupModel.ConfiguredDeviceKey != null)
            {
                comboBox_Device.SelectedValue = DeviceSetup.SetupModel.ConfiguredDeviceKey;
            }
            if (comboBox_Device.SelectedValue == null)
            {
                // NoDeviceConfigured selects something only if it is itself a key in Devices.
                // Otherwise the combo stays empty and no device is loaded.
                comboBox_Device.SelectedValue = DeviceSetup.NoDeviceConfigured;
            }
        }

        /// <summary>
        /// Runs once, after Load, the first time the form is displayed.
        /// </summary>
        private void FormSetup_Shown(object sender, EventArgs e)
        {
            // FixedDialog stops the user from resizing the window, and AutoSize already sizes it
            // to its content.
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ShowInTaskbar = true;
            this.BringToFront();
            // Windows lets a process bring its window to the foreground when it received the last
            // input event. An empty keystroke (virtual key 0) is sent first so that Activate can
            // take the foreground from another application.
            keybd_event(0, 0, 0, 0);
            // Activate comes after the fake keystroke, because the keystroke is what lets the
            // foreground change succeed.
            this.Activate();
        }

        /// <summary>
        /// Rebuilds the options area for the device now held in SetupModel.Ppd. It shows each panel
        /// whose feature the device supports, rebinds the comm type, serial and language lists, and
        /// loads saved settings into the controls. It runs after every successful device switch, so
        /// each step has to overwrite what the previous device left behind.
        /// </summary>
        private void SetControls()
        {
            // Without a device object nothing is changed, and the options panel keeps whatever
            // visibility it had before.
            if (DeviceSetup.SetupModel.Ppd == null)
                return;
            
            // Clearing first drops the previous device's comm types. With a single type the combo
            // stays unbound and its panel stays hidden.
            comboBox_CommType.DataSource = null; ;
            if (DeviceSetup.SetupModel.CommTypes.Count > 1)
            {
                // Here the members are set after DataSource. Setting ValueMember raises
                // SelectedValueChanged again, so the CommType handler ends up storing the entry's
                // Value rather than the whole entry.
                comboBox_CommType.DataSource = new BindingSource(DeviceSetup.SetupModel.CommTypes, null);
                comboBox_CommType.ValueMember = "Value";
                comboBox_CommType.DisplayMember = "Key";
            }

            // This batches the many visibility changes below into one layout pass at ResumeLayout.
            flowLayoutPanel2.SuspendLayout();
            // Control.Visible reads false while any parent is hidden, so the options panel is
            // shown before the checks below. The serial and language branches and the
            // visible-child count at the end read Visible back and would otherwise always see
            // false.
            flowLayoutPanel1.Visible = true;
            panel_CommType.Visible = DeviceSetup.SetupModel.CommTypes.Count > 1;
            // Each panel depends on one Features flag only. None of them checks CommType, so for
            // example the TCP/IP fields still show when a serial comm type is selected.
            panel_Mid.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DeviceMid);
            // The credit TID is hidden for US EMV devices even when supported. The single TID
            // field is then labelled EMV TID.
            panel_CreditMid.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DeviceCreditMid) && !DeviceSetup.SetupModel.IsUsEmvDevice;
            // The serial and TCP/IP panels are decided independently, so a device supporting both
            // shows the COM port and the IP fields together.
            panel_ComPort.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodSerial);
            panel_DefaultMessage.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DefaultMessage);
            // The IP address and IP port panels share the CommMethodTcpIp flag, so they always
            // appear and disappear together.
            panel_IpAddress.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodTcpIp);
            panel_IpPort.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodTcpIp);
            panel_SerialNumber.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.IcmpDeviceSerialNumber);
            panel_Language.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.LanguageSelection);

            if (panel_SerialNumber.Visible) //Checks if the device needs paired
            {
                comboBox_SerialNumber.ValueMember = "Value";
                comboBox_SerialNumber.DisplayMember = "Key";
                this.comboBox_SerialNumber.SelectedIndexChanged -= new System.EventHandler(this.comboBox_SerialNumber_SelectedIndexChanged); //Disabled so SerialNumber assignment does not get changed
                // Rebinding selects the first entry, and with the handler detached that selection
                // writes nothing. The writes happen only after the loop.
                comboBox_SerialNumber.DataSource = new BindingSource(DeviceSetup.GetBluetoothDevicesStartsWith("icm"), null); //Gets the bluetooth devices
                foreach (KeyValuePair<string, string> item in comboBox_SerialNumber.Items)
                {
                    if (item.Key.Equals("No Device Found")) //If there are no devices found it disables the combo box and all other controls so they cannot hit anything
                    {
                        comboBox_SerialNumber.Enabled = false;
                        flowLayoutPanel1.Enabled = false;
                    }
                    // This compare needs the stored serial before anything overwrites it, which is
                    // why the change handler is detached during the rebind.
                    if (item.Key == DeviceSetup.SetupModel.Ppd.MyDeviceSettings.BluetoothDeviceSerialNumber) //Checks if the saved bluetooth device is in the list and selects it
                    {
                        // This moves the selection from the first entry to the stored serial. The
                        // loop stops here, so later entries, including any placeholder after it,
                        // are not checked.
                        comboBox_SerialNumber.SelectedItem = item;
                        break;
                    }
                }
                // Whatever the combo shows after the loop is saved. When the stored serial is not
                // listed, the shown entry replaces it, and that can be the "No Device Found"
                // placeholder.
                DeviceSetup.SetupModel.Ppd.MyDeviceSettings.BluetoothDeviceSerialNumber = comboBox_SerialNumber.Text; //Saves setting
                // A paired unit's list value is its COM port, so picking a serial also sets
                // CommPort, both here and in the change handler.
                DeviceSetup.SetupModel.Ppd.MyDeviceSettings.CommPort = comboBox_SerialNumber.SelectedValue.ToString(); //Saves comport
                // Removing the handler before binding and adding it back here keeps exactly one
                // subscription, however many times SetControls runs. InitializeComponent never
                // attaches this handler.
                this.comboBox_SerialNumber.SelectedIndexChanged += new System.EventHandler(this.comboBox_SerialNumber_SelectedIndexChanged); //Enabled combo box change meothd
                // Battery alerts have no feature flag of their own. They are offered exactly when
                // the serial-number panel is shown.
                panel_NotificationSetting.Visible = true;
            }
            else
            {
                // Only this branch re-enables the options panel and serial combo after an empty
                // Bluetooth list disabled them. Choosing a device without the serial panel is what
                // clears that state.
                panel_NotificationSetting.Visible = false;
                flowLayoutPanel1.Enabled = true;
                comboBox_SerialNumber.Enabled = true;
            }
            
            // This and the following flags are applied after the serial branch, so a device
            // without the serial panel also leaves the options panel enabled before they run.
            panel_EditLogo.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.ShowLogo);
            panel_LoadForms.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.LoadForms);
            panel_SlideShow.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.SlideShow);
            panel_LoadSettings.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.EmvConfigureDevice);
            // The contactless panel is hidden for every device, although the Test button still
            // writes its result into the label inside it.
            panel_ContactlessEnabled.Visible = false;
            panel_DeviceUpdate.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DeviceUpdate);
            panel_LogoTemplate.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.LogoTemplate);
            panelLoadScript.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.LoadScript);
            panel_Test.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.TestDevice);
            // The panel depends on ScheduledUpdates, while the button text further down depends on
            // UnattendedDevices.
            panel_UpdateSchedule.Visible = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.ScheduledUpdates);

            // The whole options panel is hidden when no child panel is left visible, as for a
            // device supporting none of these features.
            flowLayoutPanel1.Visible = flowLayoutPanel1.Controls.Cast<Control>().Count(control => control.Visible) != 0;
            // The saved CommType is reselected only when there is a real choice. A saved type that
            // is not in the list leaves the combo with no selection, and the handler then stores
            // null.
            comboBox_CommType.SelectedValue = DeviceSetup.SetupModel.CommTypes.Count > 1 ? DeviceSetup.SetupModel.Ppd.MyDeviceSettings.CommType : "";
            // The saved port read below is SetupModel.CommPort, not the MyDeviceSettings.CommPort
            // that the serial branch above may have just written.
            if (DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodSerial))
            {
                // Ports is an editable combo. A saved port that is not a list key is shown as
                // typed text instead of as a selection.
                if (!DeviceSetup.SetupModel.CommPorts.ContainsKey(DeviceSetup.SetupModel.CommPort))
                {
                    comboBox_Ports.Text = DeviceSetup.SetupModel.CommPort;
                }
                else
                {
                    comboBox_Ports.SelectedValue = DeviceSetup.SetupModel.CommPort;
                }
            }

            if (panel_Language.Visible) //Checks if the language setting is visible
            {
                comboBox_DefaultLanguage.ValueMember = "Value";
                comboBox_DefaultLanguage.DisplayMember = "Key";
                this.comboBox_DefaultLanguage.SelectedIndexChanged -= new System.EventHandler(this.comboBox_DefaultLanguage_SelectedIndexChanged); //Disabled so language assignment does not get changed
                // Each language entry shows its Key, and the change handler stores its Value.
                comboBox_DefaultLanguage.DataSource = new BindingSource(DeviceSetup.GetCanadianLanguages(), null); //Sets language based on default available
                foreach (KeyValuePair<string, string> item in comboBox_DefaultLanguage.Items) //Checks if the saved language setting is in the list
                {
                    // Matching is on Key. With no match the first entry chosen by binding stays
                    // selected, and because the handler is detached nothing is written back,
                    // unlike the serial branch.
                    if (item.Key == DeviceSetup.SetupModel.Ppd.MyDeviceSettings.DefaultCanadianLanguage)
                    {
                        comboBox_DefaultLanguage.SelectedItem = item;
                        break;
                    }
                }
                // As with the serial combo, removing and re-adding the handler keeps a single
                // subscription across repeated SetControls calls.
                this.comboBox_DefaultLanguage.SelectedIndexChanged += new System.EventHandler(this.comboBox_DefaultLanguage_SelectedIndexChanged); //Enabled combo box change meothd
            }
            


            // Setting Text raises TextChanged, so these assignments also write back to
            // MyDeviceSettings. When the text changes, a null Text is stored there as an empty
            // string.
            textBox_IpAddress.Text = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodTcpIp) ? DeviceSetup.SetupModel.Ppd.MyDeviceSettings.IpAddress : null;
            // The spinner's minimum is -1 and its maximum 65535, so -1 is in range and marks a
            // device without TCP/IP. The change handler copies that -1 into IpPort.
            numericUpDown_IpPort.Value = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.CommMethodTcpIp) ? DeviceSetup.SetupModel.Ppd.MyDeviceSettings.IpPort : -1;
            // A device without DeviceMid gets an empty box, so the TextChanged write-back may
            // replace the stored Mid with an empty string.
            textBox_Mid.Text = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DeviceMid) ? DeviceSetup.SetupModel.Ppd.MyDeviceSettings.Mid : null;
            // The credit TID is loaded whenever it is supported, even for US EMV devices whose
            // credit panel is hidden.
            textBox_CreditMid.Text = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DeviceCreditMid) ? DeviceSetup.SetupModel.Ppd.MyDeviceSettings.CreditMid : null;
            textBox_DefaultMessage.Text = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.DefaultMessage) ? DeviceSetup.SetupModel.Ppd.MyDeviceSettings.DefaultMessage : null;
            
            lblMid.Text = DeviceSetup.SetupModel.IsUsEmvDevice ? "EMV TID" : "Debit TID";

            // Devices with UnattendedDevices schedule updates from this button; all others get the
            // restart schedule from it.
            button_UpdateSchedule.Text = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.UnattendedDevices) ? "Set Device Update Schedule" : "Set Device Restart Schedule";

            // One layout pass applies all the visibility changes above, so the dialog resizes once
            // per device switch.
            flowLayoutPanel2.ResumeLayout();
            // This is loaded for every device, even when the notification panel is hidden. The
            // handler writes it back only if Checked actually changes.
            checkBox_NotificationSetting.Checked = DeviceSetup.SetupModel.Ppd.MyDeviceSettings.BatteryNotificationsEnabled;
        }

        /// <summary>
        /// Runs the device test. For non-legacy devices that pass and support contactless, it
        /// briefly opens the device again to find out whether contactless is enabled.
        /// </summary>
        private void ButtonTestClick(object sender, EventArgs e)
        {
            // For example, if the previous handler finished at time T and a queued click is
            // dispatched at T+40 ms, 40 < 100 and the click is dropped. A click at T+150 ms runs.
            if (DateTime.Now.Subtract(_lastButtonHandlerComplete).TotalMilliseconds < 100)
                return;

            // Disabling the form blocks input while the synchronous device call runs. It is
            // re-enabled afterwards and the dialog reactivated, as in the other button handlers.
            Enabled = false;

            // TopMost is dropped while the legacy routine runs so windows it opens are not kept
            // behind this dialog, then set back. The dialog is topmost afterwards even if it was
            // not before.
            if (DeviceSetup.SetupModel.Ppd.LegacyDevice)
            {
                TopMost = false;
                DeviceSetup.RunTestLegacy();
                TopMost = true;
            }
            else if (DeviceSetup.RunSetupTest() && DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.ContactlessSupported))
            {
                // The contactless state is read between Init and Close, so the device is held open
                // only for this query.
                DeviceSetup.SetupModel.Ppd.Init();
                // Boolean.ToString writes "True" or "False" over the designer's "Unknown".
                labelContactlessSupport.Text = DeviceSetup.SetupModel.Ppd.SupportsFeature(Features.ContactlessEnabled).ToString();
                DeviceSetup.SetupModel.Ppd.Close();
            }
            
            Enabled = true;
            _lastButtonHandlerComplete = DateTime.Now;
            Activate();
        }

        /// <summary>
        /// Sends forms to the device, going through the legacy routine when the device is a legacy
        /// one. It follows the same guard, disable and reactivate sequence as the test button.
        /// </summary>
        private void ButtonLoadFormsClick(object sender, EventArgs e)
        {
            if (DateTime.Now.Subtract(_lastButtonHandlerComplete).TotalMilliseconds < 100)
                return;

            Enabled = false;

            // Only the legacy routines are wrapped in the TopMost toggle. The newer routine runs
            // with the dialog's TopMost unchanged.
            if (DeviceSetup.SetupModel.Ppd.LegacyDevice)
            {
                TopMost = false;
                DeviceSetup.LoadFormsLegacy();
                TopMost = true;
            }
            else
            {
                DeviceSetup.LoadForms();
            }

            Enabled = true;
            _lastButtonHandlerComplete = DateTime.Now;
            Activate();
        }

        /// <summary>
        /// Opens logo editing for the current device, with the same legacy split and TopMost
        /// handling as the other actions.
        /// </summary>
        private void ButtonEditLogoClick(object sender, EventArgs e)
        {
            if (DateTime.Now.Subtract(_lastButtonHandlerComplete).TotalMilliseconds < 100)
                return;

            Enabled = false;

            if (DeviceSetup.SetupModel.Ppd.LegacyDevice)
            {
                TopMost = false;
                DeviceSetup.EditLogoLegacy();
                TopMost = true;
            }
            else
            {
                DeviceSetup.EditLogo();
            }

            Enabled = true;
            _lastButtonHandlerComplete = DateTime.Now;
            Activate();
        }

        /// <summary>
        /// Starts the slide show routine for the device, split between legacy and newer devices
        /// like the actions above it.
        /// </summary>
        private void ButtonSlideShowClick(object sender, EventArgs e)
        {
            if (DateTime.Now.Subtract(_lastButtonHandlerComplete).TotalMilliseconds < 100)
                return;

            Enabled = false;

            if (DeviceSetup.SetupModel.Ppd.LegacyDevice)
            {
                TopMost = false;
                DeviceSetup.SlideShowLegacy();
                TopMost = true;
            }
            else
            {
                DeviceSetup.SlideShow();
            }

            Enabled = true;
            _lastButtonHandlerComplete = DateTime.Now;
            Activate();
        }

        /// <summary>
        /// The OK button has no 100 ms click guard, so a queued second click can call AcceptClose
        /// again if the first call kept the dialog open.
        /// </summary>
        private void ButtonOkClick(object sender, EventArgs e)
        {
            // The form is disabled so no settings can change while AcceptClose decides whether to
            // save them.
            Enabled = false;
            bool result = DeviceSetup.AcceptClose();
            Enabled = true;
            // When AcceptClose returns false, the dialog stays open so the settings can be
            // corrected.
            if (result)
            {
                Close();
            }
            else
            {
                Activate();
            }
        }

        /// <summary>
        /// The form is disabled only for the length of CancelClose, and the window closes right
        /// after it.
        /// </summary>
        private void ButtonCancelClick(object sender, EventArgs e)
        {
            Enabled = false;
            // The dialog closes whatever the outcome of CancelClose.
            DeviceSetup.CancelClose();
            Enabled = true;
            Close();
        }

        /// <summary>
        /// Sends the EMV configuration to the device. Unlike the test and logo actions, there is no
        /// legacy branch and no TopMost toggle.
        /// </summary>
        private void button_LoadSettings_Click(object sender, EventArgs e)
        {
            if (DateTime.Now.Subtract(_lastButtonHandlerComplete).TotalMilliseconds < 100)
                return;

            Enabled = false;

            DeviceSetup.LoadSettings();

            Enabled = true;
            _lastButtonHandlerComplete = DateTime.Now;
            Activate();
        }

        /// <summary>
        /// Opens the schedule dialog, the only action here that calls DeviceUpdateSchedule instead
        /// of DeviceSetup. Which schedule it means is set by the button text chosen in SetControls.
        /// </summary>
        private void button_UpdateSchedule_Click(object sender, EventArgs e)
        {
            if (DateTime.Now.Subtract(_lastButtonHandlerComplete).TotalMilliseconds < 100)
                return;

            Enabled = false;

            DeviceUpdateSchedule.ShowUpdateSchedule();

            Enabled = true;
            _lastButtonHandlerComplete = DateTime.Now;
            Activate();
        }

        /// <summary>
        /// Starts a device update through DeviceSetup, using the same guard and re-enable sequence
        /// as the other actions.
        /// </summary>
        private void button_DeviceUpdate_Click(object sender, EventArgs e)
        {
            if (DateTime.Now.Subtract(_lastButtonHandlerComplete).TotalMilliseconds < 100)
                return;

            Enabled = false;

            DeviceSetup.DeviceUpdate();

            Enabled = true;
            _lastButtonHandlerComplete = DateTime.Now;
            Activate();
        }
        
        /// <summary>
        /// Saves a logo template through DeviceSetup, again behind the 100 ms guard.
        /// </summary>
        private void buttonLogoTemplate_Click(object sender, EventArgs e)
        {
            if (DateTime.Now.Subtract(_lastButtonHandlerComplete).TotalMilliseconds < 100)
                return;

            Enabled = false;

            DeviceSetup.LogoTemplate();

            Enabled = true;
            _lastButtonHandlerComplete = DateTime.Now;
            Activate();
        }

        /// <summary>
        /// Loads a script onto the device through DeviceSetup, again behind the 100 ms guard.
        /// </summary>
        private void buttonLoadScript_Click(object sender, EventArgs e)
        {
            if (DateTime.Now.Subtract(_lastButtonHandlerComplete).TotalMilliseconds < 100)
                return;

            Enabled = false;

            DeviceSetup.LoadScript();

            Enabled = true;
            _lastButtonHandlerComplete = DateTime.Now;
            Activate();
        }

        /// <summary>
        /// Searches for a connected device and fills the device, port and serial selections from
        /// what it finds. This handler neither disables the form nor applies the click guard.
        /// </summary>
        private void buttonAutoDetect_Click(object sender, EventArgs e)
        {
            // A new detector is created on each click, so no detection state carries over between
            // clicks.
            var deviceDetector = new DeviceDetector();

            string device;
            string commPort;
            string serialNumber;
            var connectedDevices = deviceDetector.FindConnectedDevice(out device, out commPort, out serialNumber);
            // FindConnectedDevice returns the number of devices found and fills the out values
            // with one of them. A count of 0 leaves nothing to apply.
            if (connectedDevices == 0)
            {
                Utility.GenerateMessageBox(@"No Devices could be detected.  Please configure the device manually.", @"Auto Detect", CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.Ok);
            }
            else
            {
                try
                {                   
                    // Selecting the device first runs SetControls, which rebuilds the serial list
                    // searched below. If the detected port is not in the list, FindStringExact
                    // gives -1, SelectedValue becomes null and ToString throws. That lands in the
                    // catch, which shows the same message as finding nothing.
                    comboBox_Device.SelectedIndex = comboBox_Device.FindStringExact(device);
                    // FindStringExact matches the shown Key text of the port entries.
                    comboBox_Ports.SelectedIndex = comboBox_Ports.FindStringExact(commPort);
                    comboBox_Ports.Text = comboBox_Ports.SelectedValue.ToString();
                    // If the serial panel is visible, the change handler is attached and writes
                    // the serial and its port as this selection changes.
                    comboBox_SerialNumber.SelectedIndex = comboBox_SerialNumber.FindStringExact(serialNumber);
                    // This is written after the serial selection because that selection's handler
                    // overwrites CommPort with the serial entry's value. When no entry matches,
                    // the handler instead clears the serial number and CommType.
                    DeviceSetup.SetupModel.Ppd.MyDeviceSettings.CommPort = comboBox_Ports.SelectedValue.ToString();
                }
                catch
                {                    
                    Utility.GenerateMessageBox(@"No Devices could be detected.  Please configure the device manually.", @"Auto Detect", CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.Ok);
                    return;
                }

                // With several devices, the one reported has already been applied; this message
                // only warns that it may be the wrong one.
                if (connectedDevices > 1)
                {
                    // This is informational only. Nothing is undone, and the settings applied
                    // above stay in MyDeviceSettings.
                    Utility.GenerateMessageBox(@"More than one device was found.  If the automatically configured device is not correct, please configure the device manually.", @"Auto Detect", CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons.Ok);
                }
            }

            // Activate brings the dialog back to the front after the message boxes close.
            Activate();
        }
        #region Control value changed
        /// <summary>
        /// Handles every change of device, including the ones raised by binding in the constructor
        /// and by Load.
        /// </summary>
        private void ComboBoxDeviceSelectedValueChanged(object sender, EventArgs e)
        {
            // SelectedValue is null while the list is rebound or when nothing matches.
            if (comboBox_Device.SelectedValue == null)
                return;
            
            // The previous device is closed before switching. Ppd is null until a device has been
            // set.
            DeviceSetup.SetupModel.Ppd?.Close();

            // When the new device cannot be set, the options are hidden rather than left showing
            // the previous device's panels.
            if (DeviceSetup.SetSelectedDevice(comboBox_Device.SelectedValue.ToString()))
            {
                // SetControls reads the new Ppd, so it must run only after SetSelectedDevice has
                // succeeded.
                SetControls();
            }
            else
            {
                flowLayoutPanel1.Visible = false;
            }
        }

        private void textBox_Mid_TextChanged(object sender, EventArgs e)
        {
            // The guard covers edits made while no device object exists. Nothing is stored for
            // them, and they are not replayed when a device is set later.
            if (DeviceSetup.SetupModel.Ppd == null)
                return;
            
            // Text is written on every change, so each keystroke is stored immediately. For
            // example, typing 12 stores "1" and then "12".
            DeviceSetup.SetupModel.Ppd.MyDeviceSettings.Mid = textBox_Mid.Text;
        }

        private void textBox_CreditMid_TextChanged(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
                return;
            
            DeviceSetup.SetupModel.Ppd.MyDeviceSettings.CreditMid = textBox_CreditMid.Text;
        }

        /// <summary>
        /// Stores the chosen comm type. Binding, the ValueMember change and the reselection in
        /// SetControls all raise this handler.
        /// </summary>
        private void comboBox_CommType_SelectedValueChanged(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
                return;

            // An unbound or empty selection stores a null comm type.
            if (comboBox_CommType.SelectedValue == null)
            {
                DeviceSetup.SetupModel.Ppd.MyDeviceSettings.CommType = null;
                return;
            }

            DeviceSetup.SetupModel.Ppd.MyDeviceSettings.CommType = comboBox_CommType.SelectedValue.ToString();
        }

        private void comboBox_Ports_SelectedValueChanged(object sender, EventArgs e)
        {
            // Binding the port list in the constructor raises this handler, and at that point a
            // device may not exist yet.
            if (DeviceSetup.SetupModel.Ppd == null)
                return;

            // Text typed into the editable combo leaves SelectedValue null. That text reaches
            // CommPort only through the KeyUp handler.
            if (comboBox_Ports.SelectedValue == null)
                return;

            DeviceSetup.SetupModel.Ppd.MyDeviceSettings.CommPort = comboBox_Ports.SelectedValue.ToString();
        }
        
        /// <summary>
        /// Copies the spinner into IpPort. SetControls uses -1 to mark a device without TCP/IP.
        /// </summary>
        private void numericUpDown_IpPort_ValueChanged(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
                return;

            // The spinner's range is -1 to 65535, so the int cast cannot overflow.
            DeviceSetup.SetupModel.Ppd.MyDeviceSettings.IpPort = (int)numericUpDown_IpPort.Value;
        }

        private void textBox_DefaultMessage_TextChanged(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
                return;

            DeviceSetup.SetupModel.Ppd.MyDeviceSettings.DefaultMessage = textBox_DefaultMessage.Text;
        }

        /// <summary>
        /// Text is written as typed, with no format check, so a partial entry such as "192.1" is
        /// stored as it stands.
        /// </summary>
        private void textBox_IpAddress_TextChanged(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
                return;

            DeviceSetup.SetupModel.Ppd.MyDeviceSettings.IpAddress = textBox_IpAddress.Text;
        }

        /// <summary>
        /// This copies typed port names that match no list entry, which the SelectedValueChanged
        /// handler skips.
        /// </summary>
        private void comboBox_Ports_KeyUp(object sender, KeyEventArgs e)
        {
            // Runs on every key release, so CommPort follows partial text as it is typed. For
            // example, typing C, O, M stores "C", then "CO", then "COM".
            DeviceSetup.SetupModel.Ppd.MyDeviceSettings.CommPort = comboBox_Ports.Text;
        }

        /// <summary>
        /// Attached only by SetControls and only when the language panel is visible. It stores the
        /// chosen language entry.
        /// </summary>
        private void comboBox_DefaultLanguage_SelectedIndexChanged(object sender, EventArgs e) 
        {
            if (DeviceSetup.SetupModel.Ppd == null)
                return;

            // With no selection, an empty language is stored rather than keeping the old one.
            if (comboBox_DefaultLanguage.SelectedValue == null)
            {
                DeviceSetup.SetupModel.Ppd.MyDeviceSettings.DefaultCanadianLanguage = string.Empty;
                return;
            }
            DeviceSetup.SetupModel.Ppd.MyDeviceSettings.DefaultCanadianLanguage = comboBox_DefaultLanguage.Text; //This line is just here to update the confirmation bar, cannot remove without messing up UI
            // This overwrites the Text stored just above, so the saved setting ends up as the
            // entry's Value.
            DeviceSetup.SetupModel.Ppd.MyDeviceSettings.DefaultCanadianLanguage = comboBox_DefaultLanguage.SelectedValue.ToString();
        }
        /// <summary>
        /// Attached only by SetControls when the serial panel is shown. It keeps the serial number
        /// and CommPort in step with the chosen paired unit.
        /// </summary>
        private void comboBox_SerialNumber_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
                return;

            if (comboBox_SerialNumber.SelectedValue == null)
            {
                DeviceSetup.SetupModel.Ppd.MyDeviceSettings.BluetoothDeviceSerialNumber = string.Empty;
                // Losing the paired unit also clears the comm type.
                DeviceSetup.SetupModel.Ppd.MyDeviceSettings.CommType = null;
                return;
            }
             DeviceSetup.SetupModel.Ppd.MyDeviceSettings.BluetoothDeviceSerialNumber = comboBox_SerialNumber.Text;
             // A port chosen earlier in the port combo is replaced by the paired unit's port.
             DeviceSetup.SetupModel.Ppd.MyDeviceSettings.CommPort = comboBox_SerialNumber.SelectedValue.ToString();
        }
        /// <summary>
        /// Stores the battery alert choice for the current device.
        /// </summary>
        private void checkBox_NotificationSetting_CheckedChanged(object sender, EventArgs e)
        {
            if (DeviceSetup.SetupModel.Ppd == null)
                return;

            DeviceSetup.SetupModel.Ppd.MyDeviceSettings.BatteryNotificationsEnabled = checkBox_NotificationSetting.Checked;
            
        }
        #endregion

        /// <summary>
        /// Used only by the call in the Shown handler, where every argument is 0. A flags value of
        /// 0 sends a key-down event.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        /// <summary>
        /// base.Dispose disposes the child controls through the Controls tree. The components
        /// container holds only non-control designer components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout. The options sit in flowLayoutPanel1, which is hidden until a
        /// device is loaded and sits inside flowLayoutPanel2 together with the OK and Cancel panel.
        /// Each option has its own panel so SetControls can show or hide it. Designer texts such as
        /// the sample TIDs and the spinner's starting value are set before their change handlers
        /// are attached, so they never reach the settings.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSetup));
            this.comboBox_CommType = new System.Windows.Forms.ComboBox();
            this.lblComType = new System.Windows.Forms.Label();
            this.lblComPort = new System.Windows.Forms.Label();
            this.lblIpAddress = new System.Windows.Forms.Label();
            this.button_EditLogo = new System.Windows.Forms.Button();
            this.button_Test = new System.Windows.Forms.Button();
            this.button_LoadForms = new System.Windows.Forms.Button();
            this.button_SlideShow = new System.Windows.Forms.Button();
            this.comboBox_Device = new System.Windows.Forms.ComboBox();
            this.lblDevice = new System.Windows.Forms.Label();
            this.lblIpPort = new System.Windows.Forms.Label();
            this.button_Ok = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.numericUpDown_IpPort = new System.Windows.Forms.NumericUpDown();
            this.textBox_Ip4 = new System.Windows.Forms.TextBox();
            this.textBox_Ip3 = new System.Windows.Forms.TextBox();
            this.textBox_Ip2 = new System.Windows.Forms.TextBox();
            this.textBox_Ip1 = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.textBox_IpAddress = new System.Windows.Forms.TextBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel_Language = new System.Windows.Forms.Panel();
            this.comboBox_DefaultLanguage = new System.Windows.Forms.ComboBox();
            this.lblDefaultLanguage = new System.Windows.Forms.Label();
            this.panel_SerialNumber = new System.Windows.Forms.Panel();
            this.comboBox_SerialNumber = new System.Windows.Forms.ComboBox();
            this.lblSerialNumber = new System.Windows.Forms.Label();
            this.panel_CommType = new System.Windows.Forms.Panel();
            this.panel_Mid = new System.Windows.Forms.Panel();
            this.textBox_Mid = new System.Windows.Forms.TextBox();
            this.lblMid = new System.Windows.Forms.Label();
            this.panel_CreditMid = new System.Windows.Forms.Panel();
            this.textBox_CreditMid = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel_ComPort = new System.Windows.Forms.Panel();
            this.comboBox_Ports = new System.Windows.Forms.ComboBox();
            this.panel_NotificationSetting = new System.Windows.Forms.Panel();
            this.checkBox_NotificationSetting = new System.Windows.Forms.CheckBox();
            this.lblNotificationSetting = new System.Windows.Forms.Label();
            this.panel_DefaultMessage = new System.Windows.Forms.Panel();
            this.textBox_DefaultMessage = new System.Windows.Forms.TextBox();
            this.lblDefaultMessage = new System.Windows.Forms.Label();
            this.panel_IpAddress = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel_IpPort = new System.Windows.Forms.Panel();
            this.panel_ContactlessEnabled = new System.Windows.Forms.Panel();
            this.labelContactlessSupport = new System.Windows.Forms.Label();
            this.labelContactless = new System.Windows.Forms.Label();
            this.panel_EditLogo = new System.Windows.Forms.Panel();
            this.panel_LogoTemplate = new System.Windows.Forms.Panel();
            this.buttonLogoTemplate = new System.Windows.Forms.Button();
            this.panel_Test = new System.Windows.Forms.Panel();
            this.panelLoadScript = new System.Windows.Forms.Panel();
            this.buttonLoadScript = new System.Windows.Forms.Button();
            this.panel_LoadForms = new System.Windows.Forms.Panel();
            this.panel_DeviceUpdate = new System.Windows.Forms.Panel();
            this.button_DeviceUpdate = new System.Windows.Forms.Button();
            this.panel_SlideShow = new System.Windows.Forms.Panel();
            this.panel_LoadSettings = new System.Windows.Forms.Panel();
            this.button_LoadSettings = new System.Windows.Forms.Button();
            this.panel_UpdateSchedule = new System.Windows.Forms.Panel();
            this.button_UpdateSchedule = new System.Windows.Forms.Button();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonAutoDetect = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_IpPort)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel_Language.SuspendLayout();
            this.panel_SerialNumber.SuspendLayout();
            this.panel_CommType.SuspendLayout();
            this.panel_Mid.SuspendLayout();
            this.panel_CreditMid.SuspendLayout();
            this.panel_ComPort.SuspendLayout();
            this.panel_NotificationSetting.SuspendLayout();
            this.panel_DefaultMessage.SuspendLayout();
            this.panel_IpAddress.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel_IpPort.SuspendLayout();
            this.panel_ContactlessEnabled.SuspendLayout();
            this.panel_EditLogo.SuspendLayout();
            this.panel_LogoTemplate.SuspendLayout();
            this.panel_Test.SuspendLayout();
            this.panelLoadScript.SuspendLayout();
            this.panel_LoadForms.SuspendLayout();
            this.panel_DeviceUpdate.SuspendLayout();
            this.panel_SlideShow.SuspendLayout();
            this.panel_LoadSettings.SuspendLayout();
            this.panel_UpdateSchedule.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // comboBox_CommType
            // 
            this.comboBox_CommType.FormattingEnabled = true;
            this.comboBox_CommType.Location = new System.Drawing.Point(102, 2);
            this.comboBox_CommType.Name = "comboBox_CommType";
            this.comboBox_CommType.Size = new System.Drawing.Size(115, 21);
            this.comboBox_CommType.Sorted = true;
            this.comboBox_CommType.TabIndex = 1;
            this.comboBox_CommType.SelectedValueChanged += new System.EventHandler(this.comboBox_CommType_SelectedValueChanged);
            // 
            // lblComType
            // 
            this.lblComType.AutoSize = true;
            this.lblComType.Location = new System.Drawing.Point(28, 5);
            this.lblComType.Name = "lblComType";
            this.lblComType.Size = new System.Drawing.Size(66, 13);
            this.lblComType.TabIndex = 1;
            this.lblComType.Text = "Comm. Type";
            // 
            // lblComPort
            // 
            this.lblComPort.AutoSize = true;
            this.lblComPort.Location = new System.Drawing.Point(41, 4);
            this.lblComPort.Name = "lblComPort";
            this.lblComPort.Size = new System.Drawing.Size(53, 13);
            this.lblComPort.TabIndex = 3;
            this.lblComPort.Text = "COM Port";
            // 
            // lblIpAddress
            // 
            this.lblIpAddress.AutoSize = true;
            this.lblIpAddress.Location = new System.Drawing.Point(36, 5);
            this.lblIpAddress.Margin = new System.Windows.Forms.Padding(0);
            this.lblIpAddress.Name = "lblIpAddress";
            this.lblIpAddress.Size = new System.Drawing.Size(58, 13);
            this.lblIpAddress.TabIndex = 5;
            this.lblIpAddress.Text = "IP Address";
            // 
            // button_EditLogo
            // 
            this.button_EditLogo.Location = new System.Drawing.Point(19, 1);
            this.button_EditLogo.Margin = new System.Windows.Forms.Padding(0);
            this.button_EditLogo.Name = "button_EditLogo";
            this.button_EditLogo.Size = new System.Drawing.Size(190, 23);
            this.button_EditLogo.TabIndex = 12;
            this.button_EditLogo.Text = "Edit Logo";
            this.button_EditLogo.UseVisualStyleBackColor = true;
            this.button_EditLogo.Click += new System.EventHandler(this.ButtonEditLogoClick);
            // 
            // button_Test
            // 
            this.button_Test.Location = new System.Drawing.Point(19, 1);
            this.button_Test.Margin = new System.Windows.Forms.Padding(0);
            this.button_Test.Name = "button_Test";
            this.button_Test.Size = new System.Drawing.Size(190, 23);
            this.button_Test.TabIndex = 13;
            this.button_Test.Text = "Test";
            this.button_Test.UseVisualStyleBackColor = true;
            this.button_Test.Click += new System.EventHandler(this.ButtonTestClick);
            // 
            // button_LoadForms
            // 
            this.button_LoadForms.Location = new System.Drawing.Point(19, 1);
            this.button_LoadForms.Name = "button_LoadForms";
            this.button_LoadForms.Size = new System.Drawing.Size(190, 23);
            this.button_LoadForms.TabIndex = 14;
            this.button_LoadForms.Text = "Load Forms to Device";
            this.button_LoadForms.UseVisualStyleBackColor = true;
            this.button_LoadForms.Click += new System.EventHandler(this.ButtonLoadFormsClick);
            // 
            // button_SlideShow
            // 
            this.button_SlideShow.Location = new System.Drawing.Point(19, 1);
            this.button_SlideShow.Name = "button_SlideShow";
            this.button_SlideShow.Size = new System.Drawing.Size(190, 23);
            this.button_SlideShow.TabIndex = 15;
            this.button_SlideShow.Text = "Slide Show";
            this.button_SlideShow.UseVisualStyleBackColor = true;
            this.button_SlideShow.Click += new System.EventHandler(this.ButtonSlideShowClick);
            // 
            // comboBox_Device
            // 
            this.comboBox_Device.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_Device.FormattingEnabled = true;
            this.comboBox_Device.Items.AddRange(new object[] {
            "Verifone 1000"});
            this.comboBox_Device.Location = new System.Drawing.Point(12, 53);
            this.comboBox_Device.MaxDropDownItems = 25;
            this.comboBox_Device.Name = "comboBox_Device";
            this.comboBox_Device.Size = new System.Drawing.Size(237, 21);
            this.comboBox_Device.TabIndex = 1;
            this.comboBox_Device.SelectedValueChanged += new System.EventHandler(this.ComboBoxDeviceSelectedValueChanged);
            // 
            // lblDevice
            // 
            this.lblDevice.AutoSize = true;
            this.lblDevice.Location = new System.Drawing.Point(12, 35);
            this.lblDevice.Name = "lblDevice";
            this.lblDevice.Size = new System.Drawing.Size(87, 13);
            this.lblDevice.TabIndex = 0;
            this.lblDevice.Text = "PIN Pad Device:";
            // 
            // lblIpPort
            // 
            this.lblIpPort.AutoSize = true;
            this.lblIpPort.Location = new System.Drawing.Point(55, 7);
            this.lblIpPort.Margin = new System.Windows.Forms.Padding(0);
            this.lblIpPort.Name = "lblIpPort";
            this.lblIpPort.Size = new System.Drawing.Size(39, 13);
            this.lblIpPort.TabIndex = 14;
            this.lblIpPort.Text = "IP Port";
            // 
            // button_Ok
            // 
            this.button_Ok.Location = new System.Drawing.Point(20, 9);
            this.button_Ok.Name = "button_Ok";
            this.button_Ok.Size = new System.Drawing.Size(90, 23);
            this.button_Ok.TabIndex = 0;
            this.button_Ok.Text = "&Ok";
            this.button_Ok.UseVisualStyleBackColor = true;
            this.button_Ok.Click += new System.EventHandler(this.ButtonOkClick);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Location = new System.Drawing.Point(118, 9);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(92, 23);
            this.button_Cancel.TabIndex = 1;
            this.button_Cancel.Text = "&Cancel";
            this.button_Cancel.UseVisualStyleBackColor = true;
            this.button_Cancel.Click += new System.EventHandler(this.ButtonCancelClick);
            // 
            // numericUpDown_IpPort
            // 
            this.numericUpDown_IpPort.AutoSize = true;
            this.numericUpDown_IpPort.Location = new System.Drawing.Point(102, 2);
            this.numericUpDown_IpPort.Margin = new System.Windows.Forms.Padding(0);
            this.numericUpDown_IpPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDown_IpPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            -2147483648});
            this.numericUpDown_IpPort.Name = "numericUpDown_IpPort";
            this.numericUpDown_IpPort.Size = new System.Drawing.Size(115, 20);
            this.numericUpDown_IpPort.TabIndex = 11;
            this.numericUpDown_IpPort.Value = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDown_IpPort.ValueChanged += new System.EventHandler(this.numericUpDown_IpPort_ValueChanged);
            // 
            // textBox_Ip4
            // 
            this.textBox_Ip4.Location = new System.Drawing.Point(155, 3);
            this.textBox_Ip4.Margin = new System.Windows.Forms.Padding(0);
            this.textBox_Ip4.Name = "textBox_Ip4";
            this.textBox_Ip4.Size = new System.Drawing.Size(26, 20);
            this.textBox_Ip4.TabIndex = 10;
            this.textBox_Ip4.Visible = false;
            // 
            // textBox_Ip3
            // 
            this.textBox_Ip3.Location = new System.Drawing.Point(119, 3);
            this.textBox_Ip3.Margin = new System.Windows.Forms.Padding(0);
            this.textBox_Ip3.Name = "textBox_Ip3";
            this.textBox_Ip3.Size = new System.Drawing.Size(26, 20);
            this.textBox_Ip3.TabIndex = 9;
            this.textBox_Ip3.Visible = false;
            // 
            // textBox_Ip2
            // 
            this.textBox_Ip2.Location = new System.Drawing.Point(83, 3);
            this.textBox_Ip2.Margin = new System.Windows.Forms.Padding(0);
            this.textBox_Ip2.Name = "textBox_Ip2";
            this.textBox_Ip2.Size = new System.Drawing.Size(26, 20);
            this.textBox_Ip2.TabIndex = 8;
            this.textBox_Ip2.Visible = false;
            // 
            // textBox_Ip1
            // 
            this.textBox_Ip1.Location = new System.Drawing.Point(47, 3);
            this.textBox_Ip1.Margin = new System.Windows.Forms.Padding(0);
            this.textBox_Ip1.Name = "textBox_Ip1";
            this.textBox_Ip1.Size = new System.Drawing.Size(26, 20);
            this.textBox_Ip1.TabIndex = 7;
            this.textBox_Ip1.Text = "255";
            this.textBox_Ip1.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(145, 10);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(10, 13);
            this.label6.TabIndex = 23;
            this.label6.Text = ".";
            this.label6.Visible = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Location = new System.Drawing.Point(109, 9);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(10, 13);
            this.label7.TabIndex = 24;
            this.label7.Text = ".";
            this.label7.Visible = false;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.BackColor = System.Drawing.Color.Transparent;
            this.label8.Location = new System.Drawing.Point(73, 9);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(10, 13);
            this.label8.TabIndex = 25;
            this.label8.Text = ".";
            this.label8.Visible = false;
            // 
            // textBox_IpAddress
            // 
            this.textBox_IpAddress.Location = new System.Drawing.Point(102, 2);
            this.textBox_IpAddress.Margin = new System.Windows.Forms.Padding(0);
            this.textBox_IpAddress.Name = "textBox_IpAddress";
            this.textBox_IpAddress.Size = new System.Drawing.Size(115, 20);
            this.textBox_IpAddress.TabIndex = 6;
            this.textBox_IpAddress.Text = "0.0.0.0";
            this.textBox_IpAddress.TextChanged += new System.EventHandler(this.textBox_IpAddress_TextChanged);
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanel1.Controls.Add(this.panel_Language);
            this.flowLayoutPanel1.Controls.Add(this.panel_SerialNumber);
            this.flowLayoutPanel1.Controls.Add(this.panel_CommType);
            this.flowLayoutPanel1.Controls.Add(this.panel_Mid);
            this.flowLayoutPanel1.Controls.Add(this.panel_CreditMid);
            this.flowLayoutPanel1.Controls.Add(this.panel_ComPort);
            this.flowLayoutPanel1.Controls.Add(this.panel_NotificationSetting);
            this.flowLayoutPanel1.Controls.Add(this.panel_DefaultMessage);
            this.flowLayoutPanel1.Controls.Add(this.panel_IpAddress);
            this.flowLayoutPanel1.Controls.Add(this.panel2);
            this.flowLayoutPanel1.Controls.Add(this.panel_IpPort);
            this.flowLayoutPanel1.Controls.Add(this.panel_ContactlessEnabled);
            this.flowLayoutPanel1.Controls.Add(this.panel_EditLogo);
            this.flowLayoutPanel1.Controls.Add(this.panel_LogoTemplate);
            this.flowLayoutPanel1.Controls.Add(this.panel_Test);
            this.flowLayoutPanel1.Controls.Add(this.panelLoadScript);
            this.flowLayoutPanel1.Controls.Add(this.panel_LoadForms);
            this.flowLayoutPanel1.Controls.Add(this.panel_DeviceUpdate);
            this.flowLayoutPanel1.Controls.Add(this.panel_SlideShow);
            this.flowLayoutPanel1.Controls.Add(this.panel_LoadSettings);
            this.flowLayoutPanel1.Controls.Add(this.panel_UpdateSchedule);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.flowLayoutPanel1.Size = new System.Drawing.Size(233, 594);
            this.flowLayoutPanel1.TabIndex = 0;
            this.flowLayoutPanel1.Visible = false;
            // 
            // panel_Language
            // 
            this.panel_Language.Controls.Add(this.comboBox_DefaultLanguage);
            this.panel_Language.Controls.Add(this.lblDefaultLanguage);
            this.panel_Language.Location = new System.Drawing.Point(0, 4);
            this.panel_Language.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_Language.Name = "panel_Language";
            this.panel_Language.Size = new System.Drawing.Size(231, 25);
            this.panel_Language.TabIndex = 6;
            // 
            // comboBox_DefaultLanguage
            // 
            this.comboBox_DefaultLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_DefaultLanguage.FormattingEnabled = true;
            this.comboBox_DefaultLanguage.Location = new System.Drawing.Point(102, 2);
            this.comboBox_DefaultLanguage.Name = "comboBox_DefaultLanguage";
            this.comboBox_DefaultLanguage.Size = new System.Drawing.Size(115, 21);
            this.comboBox_DefaultLanguage.TabIndex = 4;
            // 
            // lblDefaultLanguage
            // 
            this.lblDefaultLanguage.AutoSize = true;
            this.lblDefaultLanguage.Location = new System.Drawing.Point(4, 5);
            this.lblDefaultLanguage.Name = "lblDefaultLanguage";
            this.lblDefaultLanguage.Size = new System.Drawing.Size(92, 13);
            this.lblDefaultLanguage.TabIndex = 3;
            this.lblDefaultLanguage.Text = "Default Language";
            // 
            // panel_SerialNumber
            // 
            this.panel_SerialNumber.Controls.Add(this.comboBox_SerialNumber);
            this.panel_SerialNumber.Controls.Add(this.lblSerialNumber);
            this.panel_SerialNumber.Location = new System.Drawing.Point(0, 32);
            this.panel_SerialNumber.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_SerialNumber.Name = "panel_SerialNumber";
            this.panel_SerialNumber.Size = new System.Drawing.Size(229, 25);
            this.panel_SerialNumber.TabIndex = 5;
            // 
            // comboBox_SerialNumber
            // 
            this.comboBox_SerialNumber.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_SerialNumber.FormattingEnabled = true;
            this.comboBox_SerialNumber.Location = new System.Drawing.Point(105, 2);
            this.comboBox_SerialNumber.Name = "comboBox_SerialNumber";
            this.comboBox_SerialNumber.Size = new System.Drawing.Size(115, 21);
            this.comboBox_SerialNumber.TabIndex = 4;
            // 
            // lblSerialNumber
            // 
            this.lblSerialNumber.AutoSize = true;
            this.lblSerialNumber.Location = new System.Drawing.Point(21, 4);
            this.lblSerialNumber.Name = "lblSerialNumber";
            this.lblSerialNumber.Size = new System.Drawing.Size(73, 13);
            this.lblSerialNumber.TabIndex = 3;
            this.lblSerialNumber.Text = "Serial Number";
            // 
            // panel_CommType
            // 
            this.panel_CommType.Controls.Add(this.lblComType);
            this.panel_CommType.Controls.Add(this.comboBox_CommType);
            this.panel_CommType.Location = new System.Drawing.Point(0, 60);
            this.panel_CommType.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_CommType.Name = "panel_CommType";
            this.panel_CommType.Size = new System.Drawing.Size(229, 25);
            this.panel_CommType.TabIndex = 0;
            // 
            // panel_Mid
            // 
            this.panel_Mid.Controls.Add(this.textBox_Mid);
            this.panel_Mid.Controls.Add(this.lblMid);
            this.panel_Mid.Location = new System.Drawing.Point(0, 88);
            this.panel_Mid.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_Mid.Name = "panel_Mid";
            this.panel_Mid.Size = new System.Drawing.Size(229, 25);
            this.panel_Mid.TabIndex = 1;
            // 
            // textBox_Mid
            // 
            this.textBox_Mid.Location = new System.Drawing.Point(102, 2);
            this.textBox_Mid.Margin = new System.Windows.Forms.Padding(0);
            this.textBox_Mid.Name = "textBox_Mid";
            this.textBox_Mid.Size = new System.Drawing.Size(115, 20);
            this.textBox_Mid.TabIndex = 2;
            this.textBox_Mid.Text = "1234567890";
            this.textBox_Mid.TextChanged += new System.EventHandler(this.textBox_Mid_TextChanged);
            // 
            // lblMid
            // 
            this.lblMid.Location = new System.Drawing.Point(10, 5);
            this.lblMid.Name = "lblMid";
            this.lblMid.Size = new System.Drawing.Size(84, 17);
            this.lblMid.TabIndex = 0;
            this.lblMid.Text = "Debit TID";
            this.lblMid.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // panel_CreditMid
            // 
            this.panel_CreditMid.Controls.Add(this.textBox_CreditMid);
            this.panel_CreditMid.Controls.Add(this.label1);
            this.panel_CreditMid.Location = new System.Drawing.Point(0, 116);
            this.panel_CreditMid.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_CreditMid.Name = "panel_CreditMid";
            this.panel_CreditMid.Size = new System.Drawing.Size(229, 25);
            this.panel_CreditMid.TabIndex = 2;
            // 
            // textBox_CreditMid
            // 
            this.textBox_CreditMid.Location = new System.Drawing.Point(102, 2);
            this.textBox_CreditMid.Margin = new System.Windows.Forms.Padding(0);
            this.textBox_CreditMid.Name = "textBox_CreditMid";
            this.textBox_CreditMid.Size = new System.Drawing.Size(115, 20);
            this.textBox_CreditMid.TabIndex = 3;
            this.textBox_CreditMid.Text = "1234567890";
            this.textBox_CreditMid.TextChanged += new System.EventHandler(this.textBox_CreditMid_TextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(39, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Credit TID";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // panel_ComPort
            // 
            this.panel_ComPort.Controls.Add(this.comboBox_Ports);
            this.panel_ComPort.Controls.Add(this.lblComPort);
            this.panel_ComPort.Location = new System.Drawing.Point(0, 144);
            this.panel_ComPort.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_ComPort.Name = "panel_ComPort";
            this.panel_ComPort.Size = new System.Drawing.Size(229, 25);
            this.panel_ComPort.TabIndex = 3;
            // 
            // comboBox_Ports
            // 
            this.comboBox_Ports.FormattingEnabled = true;
            this.comboBox_Ports.Location = new System.Drawing.Point(101, 1);
            this.comboBox_Ports.Name = "comboBox_Ports";
            this.comboBox_Ports.Size = new System.Drawing.Size(115, 21);
            this.comboBox_Ports.TabIndex = 4;
            this.comboBox_Ports.SelectedValueChanged += new System.EventHandler(this.comboBox_Ports_SelectedValueChanged);
            this.comboBox_Ports.KeyUp += new System.Windows.Forms.KeyEventHandler(this.comboBox_Ports_KeyUp);
            // 
            // panel_NotificationSetting
            // 
            this.panel_NotificationSetting.Controls.Add(this.checkBox_NotificationSetting);
            this.panel_NotificationSetting.Controls.Add(this.lblNotificationSetting);
            this.panel_NotificationSetting.Location = new System.Drawing.Point(0, 172);
            this.panel_NotificationSetting.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_NotificationSetting.Name = "panel_NotificationSetting";
            this.panel_NotificationSetting.Size = new System.Drawing.Size(229, 25);
            this.panel_NotificationSetting.TabIndex = 5;
            // 
            // checkBox_NotificationSetting
            // 
            this.checkBox_NotificationSetting.Location = new System.Drawing.Point(101, 3);
            this.checkBox_NotificationSetting.Name = "checkBox_NotificationSetting";
            this.checkBox_NotificationSetting.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.checkBox_NotificationSetting.Size = new System.Drawing.Size(106, 21);
            this.checkBox_NotificationSetting.TabIndex = 4;
            this.checkBox_NotificationSetting.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.checkBox_NotificationSetting.CheckedChanged += new System.EventHandler(this.checkBox_NotificationSetting_CheckedChanged);
            // 
            // lblNotificationSetting
            // 
            this.lblNotificationSetting.AutoSize = true;
            this.lblNotificationSetting.Location = new System.Drawing.Point(25, 6);
            this.lblNotificationSetting.Name = "lblNotificationSetting";
            this.lblNotificationSetting.Size = new System.Drawing.Size(69, 13);
            this.lblNotificationSetting.TabIndex = 1;
            this.lblNotificationSetting.Text = "Battery Alerts";
            // 
            // panel_DefaultMessage
            // 
            this.panel_DefaultMessage.Controls.Add(this.textBox_DefaultMessage);
            this.panel_DefaultMessage.Controls.Add(this.lblDefaultMessage);
            this.panel_DefaultMessage.Location = new System.Drawing.Point(0, 200);
            this.panel_DefaultMessage.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_DefaultMessage.Name = "panel_DefaultMessage";
            this.panel_DefaultMessage.Size = new System.Drawing.Size(229, 25);
            this.panel_DefaultMessage.TabIndex = 4;
            // 
            // textBox_DefaultMessage
            // 
            this.textBox_DefaultMessage.Location = new System.Drawing.Point(101, 2);
            this.textBox_DefaultMessage.Margin = new System.Windows.Forms.Padding(0);
            this.textBox_DefaultMessage.Name = "textBox_DefaultMessage";
            this.textBox_DefaultMessage.Size = new System.Drawing.Size(115, 20);
            this.textBox_DefaultMessage.TabIndex = 5;
            this.textBox_DefaultMessage.Text = "Sample Message";
            this.textBox_DefaultMessage.TextChanged += new System.EventHandler(this.textBox_DefaultMessage_TextChanged);
            // 
            // lblDefaultMessage
            // 
            this.lblDefaultMessage.AutoSize = true;
            this.lblDefaultMessage.Location = new System.Drawing.Point(7, 5);
            this.lblDefaultMessage.Margin = new System.Windows.Forms.Padding(0);
            this.lblDefaultMessage.Name = "lblDefaultMessage";
            this.lblDefaultMessage.Size = new System.Drawing.Size(87, 13);
            this.lblDefaultMessage.TabIndex = 1;
            this.lblDefaultMessage.Text = "Default Message";
            // 
            // panel_IpAddress
            // 
            this.panel_IpAddress.Controls.Add(this.lblIpAddress);
            this.panel_IpAddress.Controls.Add(this.textBox_IpAddress);
            this.panel_IpAddress.Location = new System.Drawing.Point(0, 228);
            this.panel_IpAddress.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_IpAddress.Name = "panel_IpAddress";
            this.panel_IpAddress.Size = new System.Drawing.Size(229, 25);
            this.panel_IpAddress.TabIndex = 5;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.textBox_Ip1);
            this.panel2.Controls.Add(this.textBox_Ip4);
            this.panel2.Controls.Add(this.textBox_Ip3);
            this.panel2.Controls.Add(this.textBox_Ip2);
            this.panel2.Controls.Add(this.label6);
            this.panel2.Controls.Add(this.label7);
            this.panel2.Controls.Add(this.label8);
            this.panel2.Location = new System.Drawing.Point(0, 256);
            this.panel2.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(229, 25);
            this.panel2.TabIndex = 6;
            this.panel2.Visible = false;
            // 
            // panel_IpPort
            // 
            this.panel_IpPort.Controls.Add(this.lblIpPort);
            this.panel_IpPort.Controls.Add(this.numericUpDown_IpPort);
            this.panel_IpPort.Location = new System.Drawing.Point(0, 284);
            this.panel_IpPort.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_IpPort.Name = "panel_IpPort";
            this.panel_IpPort.Size = new System.Drawing.Size(229, 25);
            this.panel_IpPort.TabIndex = 7;
            // 
            // panel_ContactlessEnabled
            // 
            this.panel_ContactlessEnabled.Controls.Add(this.labelContactlessSupport);
            this.panel_ContactlessEnabled.Controls.Add(this.labelContactless);
            this.panel_ContactlessEnabled.Location = new System.Drawing.Point(0, 312);
            this.panel_ContactlessEnabled.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_ContactlessEnabled.Name = "panel_ContactlessEnabled";
            this.panel_ContactlessEnabled.Size = new System.Drawing.Size(229, 23);
            this.panel_ContactlessEnabled.TabIndex = 8;
            // 
            // labelContactlessSupport
            // 
            this.labelContactlessSupport.AutoSize = true;
            this.labelContactlessSupport.Location = new System.Drawing.Point(142, 4);
            this.labelContactlessSupport.Margin = new System.Windows.Forms.Padding(0, 0, 0, 2);
            this.labelContactlessSupport.Name = "labelContactlessSupport";
            this.labelContactlessSupport.Size = new System.Drawing.Size(53, 13);
            this.labelContactlessSupport.TabIndex = 5;
            this.labelContactlessSupport.Text = "Unknown";
            // 
            // labelContactless
            // 
            this.labelContactless.AutoSize = true;
            this.labelContactless.Location = new System.Drawing.Point(37, 4);
            this.labelContactless.Margin = new System.Windows.Forms.Padding(0, 0, 0, 2);
            this.labelContactless.Name = "labelContactless";
            this.labelContactless.Size = new System.Drawing.Size(105, 13);
            this.labelContactless.TabIndex = 4;
            this.labelContactless.Text = "Contactless Support:";
            // 
            // panel_EditLogo
            // 
            this.panel_EditLogo.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel_EditLogo.Controls.Add(this.button_EditLogo);
            this.panel_EditLogo.Location = new System.Drawing.Point(0, 338);
            this.panel_EditLogo.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_EditLogo.Name = "panel_EditLogo";
            this.panel_EditLogo.Size = new System.Drawing.Size(229, 25);
            this.panel_EditLogo.TabIndex = 9;
            // 
            // panel_LogoTemplate
            // 
            this.panel_LogoTemplate.Controls.Add(this.buttonLogoTemplate);
            this.panel_LogoTemplate.Location = new System.Drawing.Point(0, 366);
            this.panel_LogoTemplate.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_LogoTemplate.Name = "panel_LogoTemplate";
            this.panel_LogoTemplate.Size = new System.Drawing.Size(229, 25);
            this.panel_LogoTemplate.TabIndex = 10;
            // 
            // buttonLogoTemplate
            // 
            this.buttonLogoTemplate.Location = new System.Drawing.Point(19, 1);
            this.buttonLogoTemplate.Name = "buttonLogoTemplate";
            this.buttonLogoTemplate.Size = new System.Drawing.Size(190, 23);
            this.buttonLogoTemplate.TabIndex = 14;
            this.buttonLogoTemplate.Text = "Save Logo Template";
            this.buttonLogoTemplate.UseVisualStyleBackColor = true;
            this.buttonLogoTemplate.Click += new System.EventHandler(this.buttonLogoTemplate_Click);
            // 
            // panel_Test
            // 
            this.panel_Test.Controls.Add(this.button_Test);
            this.panel_Test.Location = new System.Drawing.Point(0, 394);
            this.panel_Test.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_Test.Name = "panel_Test";
            this.panel_Test.Size = new System.Drawing.Size(229, 25);
            this.panel_Test.TabIndex = 11;
            // 
            // panelLoadScript
            // 
            this.panelLoadScript.Controls.Add(this.buttonLoadScript);
            this.panelLoadScript.Location = new System.Drawing.Point(0, 422);
            this.panelLoadScript.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panelLoadScript.Name = "panelLoadScript";
            this.panelLoadScript.Size = new System.Drawing.Size(229, 25);
            this.panelLoadScript.TabIndex = 12;
            // 
            // buttonLoadScript
            // 
            this.buttonLoadScript.Location = new System.Drawing.Point(19, 1);
            this.buttonLoadScript.Name = "buttonLoadScript";
            this.buttonLoadScript.Size = new System.Drawing.Size(190, 23);
            this.buttonLoadScript.TabIndex = 14;
            this.buttonLoadScript.Text = "Load Script to Device";
            this.buttonLoadScript.UseVisualStyleBackColor = true;
            this.buttonLoadScript.Click += new System.EventHandler(this.buttonLoadScript_Click);
            // 
            // panel_LoadForms
            // 
            this.panel_LoadForms.Controls.Add(this.button_LoadForms);
            this.panel_LoadForms.Location = new System.Drawing.Point(0, 450);
            this.panel_LoadForms.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_LoadForms.Name = "panel_LoadForms";
            this.panel_LoadForms.Size = new System.Drawing.Size(229, 25);
            this.panel_LoadForms.TabIndex = 13;
            // 
            // panel_DeviceUpdate
            // 
            this.panel_DeviceUpdate.Controls.Add(this.button_DeviceUpdate);
            this.panel_DeviceUpdate.Location = new System.Drawing.Point(0, 478);
            this.panel_DeviceUpdate.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_DeviceUpdate.Name = "panel_DeviceUpdate";
            this.panel_DeviceUpdate.Size = new System.Drawing.Size(229, 25);
            this.panel_DeviceUpdate.TabIndex = 14;
            // 
            // button_DeviceUpdate
            // 
            this.button_DeviceUpdate.Location = new System.Drawing.Point(19, 1);
            this.button_DeviceUpdate.Name = "button_DeviceUpdate";
            this.button_DeviceUpdate.Size = new System.Drawing.Size(190, 23);
            this.button_DeviceUpdate.TabIndex = 14;
            this.button_DeviceUpdate.Text = "Device Update";
            this.button_DeviceUpdate.UseVisualStyleBackColor = true;
            this.button_DeviceUpdate.Click += new System.EventHandler(this.button_DeviceUpdate_Click);
            // 
            // panel_SlideShow
            // 
            this.panel_SlideShow.Controls.Add(this.button_SlideShow);
            this.panel_SlideShow.Location = new System.Drawing.Point(0, 506);
            this.panel_SlideShow.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_SlideShow.Name = "panel_SlideShow";
            this.panel_SlideShow.Size = new System.Drawing.Size(229, 25);
            this.panel_SlideShow.TabIndex = 15;
            // 
            // panel_LoadSettings
            // 
            this.panel_LoadSettings.Controls.Add(this.button_LoadSettings);
            this.panel_LoadSettings.Location = new System.Drawing.Point(0, 534);
            this.panel_LoadSettings.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_LoadSettings.Name = "panel_LoadSettings";
            this.panel_LoadSettings.Size = new System.Drawing.Size(229, 25);
            this.panel_LoadSettings.TabIndex = 16;
            // 
            // button_LoadSettings
            // 
            this.button_LoadSettings.Location = new System.Drawing.Point(19, 1);
            this.button_LoadSettings.Name = "button_LoadSettings";
            this.button_LoadSettings.Size = new System.Drawing.Size(190, 23);
            this.button_LoadSettings.TabIndex = 16;
            this.button_LoadSettings.Text = "Load Settings to Device";
            this.button_LoadSettings.UseVisualStyleBackColor = true;
            this.button_LoadSettings.Click += new System.EventHandler(this.button_LoadSettings_Click);
            // 
            // panel_UpdateSchedule
            // 
            this.panel_UpdateSchedule.Controls.Add(this.button_UpdateSchedule);
            this.panel_UpdateSchedule.Location = new System.Drawing.Point(0, 562);
            this.panel_UpdateSchedule.Margin = new System.Windows.Forms.Padding(0, 1, 0, 2);
            this.panel_UpdateSchedule.Name = "panel_UpdateSchedule";
            this.panel_UpdateSchedule.Size = new System.Drawing.Size(229, 25);
            this.panel_UpdateSchedule.TabIndex = 17;
            // 
            // button_UpdateSchedule
            // 
            this.button_UpdateSchedule.Location = new System.Drawing.Point(19, 1);
            this.button_UpdateSchedule.Name = "button_UpdateSchedule";
            this.button_UpdateSchedule.Size = new System.Drawing.Size(190, 23);
            this.button_UpdateSchedule.TabIndex = 16;
            this.button_UpdateSchedule.Text = "Set Device Update Schedule";
            this.button_UpdateSchedule.UseVisualStyleBackColor = true;
            this.button_UpdateSchedule.Click += new System.EventHandler(this.button_UpdateSchedule_Click);
            // 
            // flowLayoutPanel2
            // 
            this.flowLayoutPanel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flowLayoutPanel2.AutoSize = true;
            this.flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel2.Controls.Add(this.flowLayoutPanel1);
            this.flowLayoutPanel2.Controls.Add(this.panel1);
            this.flowLayoutPanel2.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel2.Location = new System.Drawing.Point(12, 89);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new System.Drawing.Size(239, 643);
            this.flowLayoutPanel2.TabIndex = 3;
            // 
            // panel1
            // 
            this.panel1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.panel1.Controls.Add(this.button_Ok);
            this.panel1.Controls.Add(this.button_Cancel);
            this.panel1.Location = new System.Drawing.Point(3, 603);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(230, 37);
            this.panel1.TabIndex = 1;
            // 
            // buttonAutoDetect
            // 
            this.buttonAutoDetect.Location = new System.Drawing.Point(63, 9);
            this.buttonAutoDetect.Margin = new System.Windows.Forms.Padding(0);
            this.buttonAutoDetect.Name = "buttonAutoDetect";
            this.buttonAutoDetect.Size = new System.Drawing.Size(134, 23);
            this.buttonAutoDetect.TabIndex = 0;
            this.buttonAutoDetect.Text = "Auto Detect";
            this.buttonAutoDetect.UseVisualStyleBackColor = true;
            this.buttonAutoDetect.Click += new System.EventHandler(this.buttonAutoDetect_Click);
            // 
            // FormSetup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(262, 740);
            this.Controls.Add(this.buttonAutoDetect);
            this.Controls.Add(this.flowLayoutPanel2);
            this.Controls.Add(this.comboBox_Device);
            this.Controls.Add(this.lblDevice);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSetup";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Device Setup";
            this.Load += new System.EventHandler(this.FormSetupLoad);
            this.Shown += new System.EventHandler(this.FormSetup_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_IpPort)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.panel_Language.ResumeLayout(false);
            this.panel_Language.PerformLayout();
            this.panel_SerialNumber.ResumeLayout(false);
            this.panel_SerialNumber.PerformLayout();
            this.panel_CommType.ResumeLayout(false);
            this.panel_CommType.PerformLayout();
            this.panel_Mid.ResumeLayout(false);
            this.panel_Mid.PerformLayout();
            this.panel_CreditMid.ResumeLayout(false);
            this.panel_CreditMid.PerformLayout();
            this.panel_ComPort.ResumeLayout(false);
            this.panel_ComPort.PerformLayout();
            this.panel_NotificationSetting.ResumeLayout(false);
            this.panel_NotificationSetting.PerformLayout();
            this.panel_DefaultMessage.ResumeLayout(false);
            this.panel_DefaultMessage.PerformLayout();
            this.panel_IpAddress.ResumeLayout(false);
            this.panel_IpAddress.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel_IpPort.ResumeLayout(false);
            this.panel_IpPort.PerformLayout();
            this.panel_ContactlessEnabled.ResumeLayout(false);
            this.panel_ContactlessEnabled.PerformLayout();
            this.panel_EditLogo.ResumeLayout(false);
            this.panel_LogoTemplate.ResumeLayout(false);
            this.panel_Test.ResumeLayout(false);
            this.panelLoadScript.ResumeLayout(false);
            this.panel_LoadForms.ResumeLayout(false);
            this.panel_DeviceUpdate.ResumeLayout(false);
            this.panel_SlideShow.ResumeLayout(false);
            this.panel_LoadSettings.ResumeLayout(false);
            this.panel_UpdateSchedule.ResumeLayout(false);
            this.flowLayoutPanel2.ResumeLayout(false);
            this.flowLayoutPanel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Stays null unless the designer adds non-control components, and Dispose checks for that.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ComboBox comboBox_CommType;
        private System.Windows.Forms.Label lblComType;
        private System.Windows.Forms.Label lblComPort;
        private System.Windows.Forms.Label lblIpAddress;
        private System.Windows.Forms.Button button_EditLogo;
        private System.Windows.Forms.Button button_Test;
        private System.Windows.Forms.Button button_LoadForms;
        private System.Windows.Forms.Button button_SlideShow;
        /// <summary>
        /// Device picker bound to SetupModel.Devices. It is a drop-down list, so only listed keys
        /// can be chosen.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBox_Device;
        private System.Windows.Forms.Label lblDevice;
        private System.Windows.Forms.Label lblIpPort;
        private System.Windows.Forms.Button button_Ok;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.NumericUpDown numericUpDown_IpPort;
        private System.Windows.Forms.TextBox textBox_Ip4;
        private System.Windows.Forms.TextBox textBox_Ip3;
        private System.Windows.Forms.TextBox textBox_Ip2;
        private System.Windows.Forms.TextBox textBox_Ip1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textBox_IpAddress;
        /// <summary>
        /// Options container. SetControls shows it, then hides it again when none of its child
        /// panels is visible.
        /// </summary>
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Panel panel_CommType;
        private System.Windows.Forms.Panel panel_ComPort;
        private System.Windows.Forms.Panel panel_IpAddress;
        private System.Windows.Forms.Panel panel_IpPort;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel_DefaultMessage;
        private System.Windows.Forms.TextBox textBox_DefaultMessage;
        private System.Windows.Forms.Label lblDefaultMessage;
        private System.Windows.Forms.Panel panel_Mid;
        private System.Windows.Forms.TextBox textBox_Mid;
        private System.Windows.Forms.Label lblMid;
        private System.Windows.Forms.Panel panel_EditLogo;
        private System.Windows.Forms.Panel panel_Test;
        private System.Windows.Forms.Panel panel_LoadForms;
        private System.Windows.Forms.Panel panel_SlideShow;
        /// <summary>
        /// Top-down outer container whose layout SetControls suspends while it toggles the panels.
        /// </summary>
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel_LoadSettings;
        private System.Windows.Forms.Button button_LoadSettings;
        private System.Windows.Forms.Panel panel_UpdateSchedule;
        private System.Windows.Forms.Button button_UpdateSchedule;
        private System.Windows.Forms.Panel panel_CreditMid;
        private System.Windows.Forms.TextBox textBox_CreditMid;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel_ContactlessEnabled;
        /// <summary>
        /// Shows "Unknown" until the Test button writes True or False into it.
        /// </summary>
        private System.Windows.Forms.Label labelContactlessSupport;
        private System.Windows.Forms.Label labelContactless;
        private System.Windows.Forms.Panel panel_DeviceUpdate;
        private System.Windows.Forms.Button button_DeviceUpdate;
        /// <summary>
        /// Editable port combo. Listed choices reach CommPort through SelectedValueChanged, and
        /// typed text reaches it through KeyUp.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBox_Ports;
        private System.Windows.Forms.Panel panel_LogoTemplate;
        private System.Windows.Forms.Button buttonLogoTemplate;
        private System.Windows.Forms.Panel panelLoadScript;
        private System.Windows.Forms.Button buttonLoadScript;
        private System.Windows.Forms.Panel panel_SerialNumber;
        /// <summary>
        /// Drop-down list of paired units, rebound by SetControls each time a device with the
        /// serial feature is selected.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBox_SerialNumber;
        private System.Windows.Forms.Label lblSerialNumber;
        private System.Windows.Forms.Panel panel_NotificationSetting;
        private System.Windows.Forms.CheckBox checkBox_NotificationSetting;
        private System.Windows.Forms.Label lblNotificationSetting;
        private System.Windows.Forms.Button buttonAutoDetect;
        private System.Windows.Forms.Panel panel_Language;
        /// <summary>
        /// Language drop-down, filled and matched by SetControls only when the device supports
        /// language selection.
        /// </summary>
        private System.Windows.Forms.ComboBox comboBox_DefaultLanguage;
        private System.Windows.Forms.Label lblDefaultLanguage;
    }
}
