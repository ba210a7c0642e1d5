/*
 * Shows the progress of a device update that DeviceUpdate runs on a BackgroundWorker, which the
 * window creates when it first appears. Each report carries a percentage for the bar and two
 * strings for the labels. When the worker completes, a thrown error is turned into Failure on the
 * shared setup model before the window closes. Escape cancels through the same shared model by
 * setting a flag that the download reads.
 */
namespace VelraLio.Hardware.PinPad.UI
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using static VelraLio.Hardware.PinPad.Classes.DeviceAccessor;

    /// <summary>
    /// Device update progress. The update starts when the window is shown and the window closes
    /// with OK when it ends; Escape asks a running download to stop.
    /// </summary>
    internal class FormDeviceUpdate : Form
    {
        private Label label_MainProgress;
        private Label label_DetailProgress;
        private ProgressBar progressBar_Progress;

        public FormDeviceUpdate()
        {
            this.InitializeComponent();
        }

        private void FormDeviceUpdate_Shown(object sender, EventArgs e)
        {
            // The handlers are attached before RunUpdate, so the worker's reports and its
            // completion reach this window.
            var worker = new BackgroundWorker { WorkerReportsProgress = true };
            worker.ProgressChanged += this.WorkerOnProgressChanged;
            worker.RunWorkerCompleted += this.WorkerOnRunWorkerCompleted;
            DeviceUpdate.RunUpdate(worker);
        }

        /// <summary>
        /// UserState holds the main text first and the detail text second.
        /// </summary>
        private void WorkerOnProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The value is clamped because ProgressBar throws on a value outside 0..100; for
            // example, a report of 105 shows as 100 and a report of -3 shows as 0.
            this.progressBar_Progress.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
            this.label_MainProgress.Text = ((string[])e.UserState)[0];
            this.label_DetailProgress.Text = ((string[])e.UserState)[1];
        }

        private void WorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker that threw set no FormResponse, whose default reads as Success.
            if (e.Error != null)
            {
                DeviceSetup.SetupModel.DeviceUpdate.FormResponse = VelraLio.Hardware.PinPad.Devices.ResponseCodes.Failure;
            }
            // The window closes with OK in every case, so the outcome must be read from
            // FormResponse, not from DialogResult.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void FormDeviceUpdate_KeyDown(object sender, KeyEventArgs e)
        {
            // Sets a flag only; the download checks it, so the window stays until the worker ends.
            if (e.KeyCode == Keys.Escape)
            {
                DeviceSetup.SetupModel.DeviceUpdate.DownloadCanceled = true;
            }
        }

        private void InitializeComponent()
        {
            this.label_MainProgress = new System.Windows.Forms.Label();
            this.label_DetailProgress = new System.Windows.Forms.Label();
            this.progressBar_Progress = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // label_MainProgress
            // 
            this.label_MainProgress.Location = new System.Drawing.Point(12, 12);
            this.label_MainProgress.Name = "label_MainProgress";
            this.label_MainProgress.Size = new System.Drawing.Size(386, 23);
            // 
            // label_DetailProgress
            // 
            this.label_DetailProgress.Location = new System.Drawing.Point(12, 38);
            this.label_DetailProgress.Name = "label_DetailProgress";
            this.label_DetailProgress.Size = new System.Drawing.Size(386, 23);
            // 
            // progressBar_Progress
            // 
            this.progressBar_Progress.Location = new System.Drawing.Point(12, 66);
            this.progressBar_Progress.Name = "progressBar_Progress";
            this.progressBar_Progress.Size = new System.Drawing.Size(386, 20);
            // 
            // FormDeviceUpdate
            // 
            this.ClientSize = new System.Drawing.Size(410, 100);
            this.Controls.Add(this.label_MainProgress);
            this.Controls.Add(this.label_DetailProgress);
            this.Controls.Add(this.progressBar_Progress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDeviceUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Device Update";
            this.TopMost = true;
            this.Shown += new System.EventHandler(this.FormDeviceUpdate_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FormDeviceUpdate_KeyDown);
            this.ResumeLayout(false);
        }
    }
}
