/*
 * Runs the device form-loading job on a BackgroundWorker while showing its progress, and keeps the
 * dialog open until that job ends. Shown wires the worker's events, sets the busy flag and passes
 * the worker to DeviceLoadForms.RunLoadForms. Progress reports update the bar and two labels. On
 * completion it records Failure if the job threw, clears the flag and closes with OK. The
 * _processing flag, shared by Shown, FormClosing and completion, decides whether a close is
 * allowed.
 */
namespace VelraLio.Hardware.PinPad.UI
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using static VelraLio.Hardware.PinPad.Classes.DeviceAccessor;

    internal class FormLoadForms : Form
	{
        private IContainer components;
        private FlowLayoutPanel flowLayoutPanel;
        private Label label_MainProgress;
        private ProgressBar progressBar_CopyStatus;
        private Label label_DetailProgress;
        private Label label_VersionInfo;

        /// <summary>
        /// True from Shown until the worker completes; FormClosing refuses every close while it is
        /// set.
        /// </summary>
        private bool _processing;

	    public FormLoadForms()
	    {
            this.InitializeComponent();
            // Clears the designer placeholder text so nothing shows before the first progress
            // report.
            this.label_MainProgress.Text = ""; 
            this.label_DetailProgress.Text = "";
	    }

        private void FormLoadForms_Shown(object sender, EventArgs e)
        {
            // Not sure why...but the form needs to be activated to make it come to the top reliably
            keybd_event(0, 0, 0, 0);
            this.Activate();

            // The handlers are attached before RunLoadForms receives the worker, so no event is
            // raised before they are wired.
            BackgroundWorker worker = new BackgroundWorker();
            // Without this, BackgroundWorker.ReportProgress throws InvalidOperationException.
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += this.WorkerOnProgressChanged;
            worker.RunWorkerCompleted += this.WorkerOnRunWorkerCompleted;

            // Set before the worker starts so any close attempt is refused until
            // RunWorkerCompleted clears it.
            _processing = true;
            DeviceLoadForms.RunLoadForms(worker);
        }

        private void WorkerOnProgressChanged(Object sender, ProgressChangedEventArgs e)
        {
            // For example, a report of 40 fills the bar to 40 percent.
            this.progressBar_CopyStatus.Value = e.ProgressPercentage;
            // UserState must be a string array holding at least the main and detail text. The
            // percentage must stay within the bar's default 0–100 range.
            this.label_MainProgress.Text = ((string[]) e.UserState)[0];
            this.label_DetailProgress.Text = ((string[]) e.UserState)[1];

        }

        private void WorkerOnRunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            // Cleared before Close, otherwise this form's own FormClosing handler would cancel the
            // close.
            _processing = false;
            // A worker that threw set no FormResponse, whose default reads as Success.
            if (runWorkerCompletedEventArgs.Error != null)
            {
                DeviceSetup.SetupModel.LoadForms.FormResponse = VelraLio.Hardware.PinPad.Devices.ResponseCodes.Failure;
            }
            // OK is returned even when the job failed, so the outcome is carried only by
            // FormResponse.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// The version label is drawn in the background color, so it stays hidden until clicked.
        /// </summary>
        private void label_VersionInfo_Click(object sender, EventArgs e)
        {
            ((Label)sender).ForeColor = System.Drawing.SystemColors.ControlText;
        }

        private void FormLoadForms_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Dont let user close this if initialization is happening
            if (_processing)
            {
                // ControlBox is false, so there is no close button, but other close requests such
                // as Alt+F4 are refused here too.
                e.Cancel = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Shown and FormClosing handlers are wired here, so the load job starts only once the
        /// form is on screen.
        /// </summary>
        private void InitializeComponent()
        {
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.label_MainProgress = new System.Windows.Forms.Label();
            this.label_DetailProgress = new System.Windows.Forms.Label();
            this.progressBar_CopyStatus = new System.Windows.Forms.ProgressBar();
            this.label_VersionInfo = new System.Windows.Forms.Label();
            this.flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.Controls.Add(this.label_MainProgress);
            this.flowLayoutPanel.Controls.Add(this.label_DetailProgress);
            this.flowLayoutPanel.Controls.Add(this.progressBar_CopyStatus);
            this.flowLayoutPanel.Controls.Add(this.label_VersionInfo);
            this.flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new System.Drawing.Size(392, 100);
            this.flowLayoutPanel.TabIndex = 0;
            // 
            // label_MainProgress
            // 
            this.label_MainProgress.Location = new System.Drawing.Point(2, 2);
            this.label_MainProgress.Margin = new System.Windows.Forms.Padding(2);
            this.label_MainProgress.Name = "label_MainProgress";
            this.label_MainProgress.Padding = new System.Windows.Forms.Padding(5);
            this.label_MainProgress.Size = new System.Drawing.Size(386, 23);
            this.label_MainProgress.TabIndex = 0;
            this.label_MainProgress.Text = "Main Progress";
            this.label_MainProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label_DetailProgress
            // 
            this.label_DetailProgress.Location = new System.Drawing.Point(2, 29);
            this.label_DetailProgress.Margin = new System.Windows.Forms.Padding(2);
            this.label_DetailProgress.Name = "label_DetailProgress";
            this.label_DetailProgress.Padding = new System.Windows.Forms.Padding(5);
            this.label_DetailProgress.Size = new System.Drawing.Size(386, 23);
            this.label_DetailProgress.TabIndex = 2;
            this.label_DetailProgress.Text = "Detailed Progress";
            this.label_DetailProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBar_CopyStatus
            // 
            this.progressBar_CopyStatus.Location = new System.Drawing.Point(3, 57);
            this.progressBar_CopyStatus.Name = "progressBar_CopyStatus";
            this.progressBar_CopyStatus.Size = new System.Drawing.Size(386, 23);
            this.progressBar_CopyStatus.TabIndex = 1;
            // 
            // label_VersionInfo
            // 
            this.label_VersionInfo.AutoSize = true;
            this.label_VersionInfo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label_VersionInfo.ForeColor = System.Drawing.SystemColors.Control;
            this.label_VersionInfo.Location = new System.Drawing.Point(3, 83);
            this.label_VersionInfo.Name = "label_VersionInfo";
            this.label_VersionInfo.Size = new System.Drawing.Size(386, 13);
            this.label_VersionInfo.TabIndex = 3;
            this.label_VersionInfo.Text = "8.0.5.1 - 6/24/2014";
            this.label_VersionInfo.Click += new System.EventHandler(this.label_VersionInfo_Click);
            // 
            // FormLoadForms
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 100);
            this.ControlBox = false;
            this.Controls.Add(this.flowLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "FormLoadForms";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Loading Forms";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormLoadForms_FormClosing);
            this.Shown += new System.EventHandler(this.FormLoadForms_Shown);
            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Shown calls this Win32 keyboard-input function with all-zero arguments just before
        /// Activate.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, int dwExtraInfo);
	}
}
