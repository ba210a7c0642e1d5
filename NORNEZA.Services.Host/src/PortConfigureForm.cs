/*
 * Shows the user's port and the allowed port range, and switches the port mode between static and
 * dynamic. The constructor fills the fields from the settings. It chooses editable text boxes or
 * read-only labels based on process elevation. Save parses the text into a PortConfigure helper
 * and then calls its Save. The dynamic checkbox writes the mode to the settings as soon as it is
 * toggled, not on Save, so Cancel does not undo it.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using NORNEZA.Services.Host.Classes;
using NORNEZA.Services.Host.Interfaces;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Utilities;

namespace NORNEZA.Services.Host
{
    internal partial class PortConfigureForm : Form
    {
        private readonly IUserInterface _userInterface;
        private readonly IRcmSettings _rcmSettings;
        private readonly PortConfigure _portConfigure;
        private readonly IProcessHelper _processHelper;

        public PortConfigureForm(IRcmSettings rcmSettings, IUserInterface userInterface, IRcmController  rcmController, IProcessHelper processHelper, bool dynamicPortAssigned)
        {
            _processHelper = processHelper;
            _rcmSettings = rcmSettings;
            _userInterface = userInterface;
            _portConfigure = new PortConfigure(rcmSettings, userInterface, rcmController, processHelper);
            
            InitializeComponent();
            // This value can be replaced by the checkbox handler below when the stored mode is
            // dynamic.
            currentPortTextBox.Text = _rcmSettings.GetCurrentUserPort().ToString(CultureInfo.InvariantCulture);

            // Each range text box shares its position with a value label, so exactly one of each
            // pair is visible: elevated processes edit the range, others only read it.
            if (_processHelper.IsProcessElevated())
            {
                portRangeBeginTextBox.Text = _rcmSettings.GetPortRangeBegin().ToString(CultureInfo.InvariantCulture);
                portRangeEndTextBox.Text = _rcmSettings.GetPortRangeEnd().ToString(CultureInfo.InvariantCulture);
                fromPortValueLabel.Visible = false;
                toPortValueLabel.Visible = false;
            }
            else
            {
                fromPortValueLabel.Text = _rcmSettings.GetPortRangeBegin().ToString(CultureInfo.InvariantCulture);
                toPortValueLabel.Text = _rcmSettings.GetPortRangeEnd().ToString(CultureInfo.InvariantCulture);
                portRangeBeginTextBox.Visible = false;
                portRangeEndTextBox.Visible = false;
            }

            // The mode checkbox depends on an administrator check, which is separate from the
            // elevation check above.
            if (UserUtilities.IsAdministrator() == false)
            {
                dynamicPortsCheckBox.Enabled = false;
            }
          
            // Checked starts false, so setting it to true fires dynamicPorts_CheckedChanged during
            // construction. The stored mode is already Dynamic then, so that handler only
            // refreshes the label and text. Setting it to false fires nothing.
            if (_rcmSettings.GetCurrentPortConfiguration() == RcmPortConfiguration.Dynamic)
            {
                dynamicPortsCheckBox.Checked = true;
            }
            else
            {
                dynamicPortsCheckBox.Checked = false;
            }
        }

        /// <summary>
        /// The form stays disabled while saving and is re-enabled on every exit path.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {
            saveButton.Text = "Saving...";
            this.Enabled = false;
            try
            {
                // In dynamic mode the user port text is ignored, because it may hold "No Port
                // Assigned".
                if (_rcmSettings.GetCurrentPortConfiguration() == RcmPortConfiguration.Static)
                {
                    _portConfigure.SpecifiyNewCurrentUserPort(int.Parse(currentPortTextBox.Text));
                }

                if (_processHelper.IsProcessElevated())
                {
                    _portConfigure.SpecifiyNewPortRange(int.Parse(portRangeBeginTextBox.Text), 
                                            int.Parse(portRangeEndTextBox.Text));
                }
            }
            catch (Exception)
            {
                string message = "Please enter a value for current user port" +
                                 (_processHelper.IsProcessElevated() ? ", port range begining and port range end." : ".");
                _userInterface.NotifyUser(message, "Invalid Port");
                this.Enabled = true;
                saveButton.Text = "Save";
                return;
            }

            // If Save returns false the form stays open with the entered values, so the user can
            // retry.
            if (_portConfigure.Save())
            {
                this.Enabled = true;
                saveButton.Text = "Save";
                this.Close();
            }
            else
            {
                this.Enabled = true;
                saveButton.Text = "Save";
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Control keys such as Backspace pass, and any other non-digit is discarded. For example,
        /// typing "8a0" leaves "80".
        /// </summary>
        private void NumbersOnly_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
            {
                e.Handled = true;
            }
        }

        private void dynamicPorts_CheckedChanged(object sender, EventArgs e)
        {
            if (dynamicPortsCheckBox.Checked)
            {
                currentPortLabel.Text = "Current Acquired Port:";
                currentPortTextBox.Enabled = false;
 
                // When switching from static, DynamicPortAssigned is cleared, so the text shows
                // "No Port Assigned" until something else sets it again.
                if (_rcmSettings.GetCurrentPortConfiguration() == RcmPortConfiguration.Static)
                {
                    HostForm.DynamicPortAssigned = false;
                    _rcmSettings.SetCurrentPortConfiguration(RcmPortConfiguration.Dynamic);
                    currentPortTextBox.Text = "No Port Assigned";
                    MessageBox.Show("All users must restart the RCM for the new range to take effect.");
                }
                else if (HostForm.DynamicPortAssigned)
                {
                    currentPortTextBox.Text = _rcmSettings.GetCurrentUserPort().ToString();
                }
                else
                {
                    currentPortTextBox.Text = "No Port Assigned";
                }
            }
            else
            {
                currentPortLabel.Text = "User Port";
                currentPortTextBox.Enabled = true;        
                currentPortTextBox.Text = _rcmSettings.GetCurrentUserPort().ToString();

                // This is only written when the stored mode differs, so restoring the box to its
                // loaded state changes nothing.
                if (_rcmSettings.GetCurrentPortConfiguration() == RcmPortConfiguration.Dynamic)
                {
                    HostForm.DynamicPortAssigned = false;
                    _rcmSettings.SetCurrentPortConfiguration(RcmPortConfiguration.Static);
                }
            }
        }
    }
}
