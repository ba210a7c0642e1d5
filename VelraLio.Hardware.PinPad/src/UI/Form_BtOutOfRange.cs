/*
 * A modal prompt whose Retry button starts disabled. The device side turns Retry on and off
 * through EnableDisableRetryButton while the dialog waits, and the button pressed sets the
 * DialogResult.
 */
namespace VelraLio.Hardware.PinPad.UI
{
    using System.Windows.Forms;

    /// <summary>
    /// Tells the operator the Bluetooth pin pad is out of range. Retry, enabled only while the
    /// device is back in range, closes with Retry; Cancel closes with Cancel.
    /// </summary>
    internal class Form_BtOutOfRange : Form
    {
        private Label label_Message;
        private Button button_Retry;
        private Button button_Cancel;

        public Form_BtOutOfRange()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// May be called from the device thread; the change is passed to the form's own thread.
        /// </summary>
        internal void EnableDisableRetryButton(bool enable)
        {
            if (this.InvokeRequired)
            {
                // BeginInvoke returns at once, so the calling thread never waits on the UI thread.
                this.BeginInvoke((MethodInvoker)(() => this.button_Retry.Enabled = enable));
                return;
            }
            this.button_Retry.Enabled = enable;
        }

        private void InitializeComponent()
        {
            this.label_Message = new System.Windows.Forms.Label();
            this.button_Retry = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Message
            // 
            this.label_Message.Location = new System.Drawing.Point(12, 12);
            this.label_Message.Name = "label_Message";
            this.label_Message.Size = new System.Drawing.Size(320, 40);
            this.label_Message.Text = "The pin pad is out of Bluetooth range. Bring it closer to the computer, then press Retry.";
            // 
            // button_Retry
            // 
            this.button_Retry.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.button_Retry.Enabled = false;
            this.button_Retry.Location = new System.Drawing.Point(156, 60);
            this.button_Retry.Name = "button_Retry";
            this.button_Retry.Size = new System.Drawing.Size(84, 28);
            this.button_Retry.Text = "Retry";
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(248, 60);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(84, 28);
            this.button_Cancel.Text = "Cancel";
            // 
            // Form_BtOutOfRange
            // 
            this.AcceptButton = this.button_Retry;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(344, 100);
            this.Controls.Add(this.label_Message);
            this.Controls.Add(this.button_Retry);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_BtOutOfRange";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Device Out of Range";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
