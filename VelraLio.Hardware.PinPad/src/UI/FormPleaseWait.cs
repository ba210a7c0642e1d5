/*
 * A modeless busy window with no control box, so the user cannot close it. The marquee bar moves
 * without any progress reports, and the message is set once, after layout.
 */
namespace VelraLio.Hardware.PinPad.UI
{
    using System.Windows.Forms;

    /// <summary>
    /// Busy window: the message it was made with above a running progress bar. It is shown
    /// modeless and closed by its owner.
    /// </summary>
    internal class FormPleaseWait : Form
    {
        private Label label_Message;
        private ProgressBar progressBar;

        public FormPleaseWait(string message)
        {
            this.InitializeComponent();
            this.label_Message.Text = message;
        }

        private void InitializeComponent()
        {
            this.label_Message = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // label_Message
            // 
            this.label_Message.Location = new System.Drawing.Point(12, 12);
            this.label_Message.Name = "label_Message";
            this.label_Message.Size = new System.Drawing.Size(360, 40);
            this.label_Message.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 60);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(360, 20);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            // 
            // FormPleaseWait
            // 
            this.ClientSize = new System.Drawing.Size(384, 92);
            this.ControlBox = false;
            this.Controls.Add(this.label_Message);
            this.Controls.Add(this.progressBar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormPleaseWait";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Please Wait";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
