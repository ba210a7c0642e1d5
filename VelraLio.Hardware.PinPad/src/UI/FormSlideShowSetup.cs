/*
 * Edits the slide-show settings of the device held in DeviceSetup.SetupModel. The constructor
 * copies the device's current values into the controls. Control handlers write edits back into
 * SetupModel.SlideShowSetup. Buttons pass add, delete, test and accept to DeviceSlideShowSetup and
 * rebind the list from the model when needed. Load and FormClosed tell DeviceSlideShowSetup when
 * the window opens and closes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static VelraLio.Hardware.PinPad.Classes.DeviceAccessor;

namespace VelraLio.Hardware.PinPad.UI
{
    internal sealed partial class FormSlideShowSetup : Form
    {
        /// <summary>
        /// Reads DeviceSetup.SetupModel again on every access, so the form always works on
        /// whichever model is current.
        /// </summary>
        private static Models.ModelDeviceSetup SetupModel { get { return DeviceSetup.SetupModel; } }

        public FormSlideShowSetup()
        {
            InitializeComponent();
            // Without loaded device settings, every top-level control is disabled and then Ok
            // alone is enabled again, so the user can only close the window.
            if (!SetupModel.SlideShowSetup.DeviceSettingsLoaded)
            {
                Text = "Device Not Supported";
                foreach (var c in Controls)
                    ((Control) c).Enabled = false;
                button_Ok.Enabled = true;
            }

            // Assigning Checked below can raise CheckedChanged, which overwrites SlideShowEnabled
            // and IsUserInteracted in the model.
            SetupModel.SlideShowSetup.IsUserInteracted = false;
            // The device stores the flag as a number, and only 1 counts as enabled.
            checkBox_SlideShowEnabled.Checked = SetupModel.Ppd.MyDeviceSettings.SlideShowEnabled == 1;
            SetupModel.SlideShowSetup.SlideShowInitalState = SetupModel.Ppd.MyDeviceSettings.SlideShowEnabled == 1;
            // 0 is treated as unset and becomes 5, the control minimum; a stored 12 shows as 12. A
            // change from the default of 5 raises ValueChanged, which copies the value into the
            // model.
            numericUpDown_SlideShowPause.Value = SetupModel.Ppd.MyDeviceSettings.SlideShowPause == 0
                ? 5
                : SetupModel.Ppd.MyDeviceSettings.SlideShowPause;
            numericUpDown_SlideShowStart.Value = SetupModel.Ppd.MyDeviceSettings.SlideShowStart == 0
                ? 5
                : SetupModel.Ppd.MyDeviceSettings.SlideShowStart;
            // Devices with the AutomatedSlideShow feature get the Display button disabled.
            if (SetupModel.Ppd.SupportsFeature(Devices.Features.AutomatedSlideShow))
            {
                button_Display.Enabled = false;
            }

            // Binds a snapshot array, so the list changes only when the model is read again, as
            // Add and Delete do.
            listBox_ImageList.DataSource = SetupModel.SlideShowSetup.ImageList.ToArray();
        }

        #region For Keyboard Display

        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);

        /// <summary>
        /// Sends a synthetic keyboard event through user32 and then activates the form.
        /// </summary>
        private void FormSlideShowSetup_Shown(object sender, EventArgs e)
        {
            keybd_event(0, 0, 0, 0);
            this.Activate();
        }

        #endregion

        private void FormSlideShowSetup_FormClosed(object sender, FormClosedEventArgs e)
        {
            DeviceSlideShowSetup.UiClosing();
        }

        /// <summary>
        /// The whole form stays disabled while Test runs on the UI thread. A non-blank error
        /// message replaces the button caption.
        /// </summary>
        private void button_Test_Click(object sender, EventArgs e)
        {
            Enabled = false;
            button_Test.Text = "Please Wait";
            DeviceSlideShowSetup.Test(out var errorMessage);
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                button_Test.Text = errorMessage;
            }
            Enabled = true;
            Activate();
        }

        /// <summary>
        /// The form is disabled while AcceptOk runs, and it closes afterwards.
        /// </summary>
        private void button_Ok_Click(object sender, EventArgs e)
        {
            Enabled = false;
            DeviceSlideShowSetup.AcceptOk();
            Enabled = true;
            Close();
        }

        /// <summary>
        /// SelectedItem is null when nothing is selected. The list is rebound only when DeleteSlide
        /// returns true.
        /// </summary>
        private void button_Delete_Click(object sender, EventArgs e)
        {
            if (!DeviceSlideShowSetup.DeleteSlide(listBox_ImageList.SelectedItem)) return;
            listBox_ImageList.DataSource = SetupModel.SlideShowSetup.ImageList.ToArray();
        }

        private void button_Add_Click(object sender, EventArgs e)
        {
            if (!DeviceSlideShowSetup.AddSlide()) return;
            listBox_ImageList.DataSource = SetupModel.SlideShowSetup.ImageList.ToArray();
        }

        private void checkBox_SlideShowEnabled_CheckedChanged(object sender, EventArgs e)
        {
            SetupModel.SlideShowSetup.SlideShowEnabled = checkBox_SlideShowEnabled.Checked;
            // IsUserInteracted takes the current TestSlideShowRunning value, not simply true.
            SetupModel.SlideShowSetup.IsUserInteracted = SetupModel.SlideShowSetup.TestSlideShowRunning;
        }

        private void numericUpDown_SlideShowStart_ValueChanged(object sender, EventArgs e)
        {
            // The control keeps the value between 5 and 300, so the cast to int is exact.
            SetupModel.SlideShowSetup.SlideShowStart = (int) numericUpDown_SlideShowStart.Value;
        }

        private void numericUpDown_SlideShowPause_ValueChanged(object sender, EventArgs e)
        {
            SetupModel.SlideShowSetup.SlideShowPause = (int) numericUpDown_SlideShowPause.Value;
        }

        private void FormSlideShowSetup_Load(object sender, EventArgs e)
        {
            DeviceSlideShowSetup.UiLoaded();
        }

    }
}
