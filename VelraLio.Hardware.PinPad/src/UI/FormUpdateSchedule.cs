/*
 * Edits the restart time kept in the shared setup model. The constructor loads that time and
 * presets the answer to PcCancelled, so closing through Cancel or the window itself needs no
 * handler. OK writes the time back, asks the pad whether it is a V4 device, and saves with that
 * answer.
 */
namespace VelraLio.Hardware.PinPad.UI
{
    using System;
    using System.Windows.Forms;
    using VelraLio.Hardware.PinPad.Devices;
    using static VelraLio.Hardware.PinPad.Classes.DeviceAccessor;

    /// <summary>
    /// Picks the time of day at which the pad restarts after a scheduled update. OK saves it
    /// (and applies it to a V4 pad) and answers Success; Cancel answers PcCancelled.
    /// </summary>
    internal class FormUpdateSchedule : Form
    {
        private Label label_Time;
        private DateTimePicker dateTimePicker_Time;
        private Button button_Ok;
        private Button button_Cancel;

        public FormUpdateSchedule()
        {
            this.InitializeComponent();
            // LoadSettings has already lifted the stored time into the picker's range (year 1753 on).
            this.dateTimePicker_Time.Value = DeviceSetup.SetupModel.DeviceUpdateSchedule.ScheduledDeviceUpdateTime;
            DeviceSetup.SetupModel.DeviceUpdateSchedule.FormResponse = ResponseCodes.PcCancelled;
        }

        private void button_Ok_Click(object sender, EventArgs e)
        {
            DeviceSetup.SetupModel.DeviceUpdateSchedule.ScheduledDeviceUpdateTime = this.dateTimePicker_Time.Value;

            string deviceId;
            bool isV4Device;
            // A failed device ID query counts the same as a pad that is not V4; the time is still
            // saved.
            var isV4 = DeviceSetup.SetupModel.Ppd.GetDeviceID(out deviceId, out isV4Device) == ResponseCodes.Success && isV4Device;
            DeviceUpdateSchedule.SaveSettings(isV4);

            DeviceSetup.SetupModel.DeviceUpdateSchedule.FormResponse = ResponseCodes.Success;
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.label_Time = new System.Windows.Forms.Label();
            this.dateTimePicker_Time = new System.Windows.Forms.DateTimePicker();
            this.button_Ok = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Time
            // 
            this.label_Time.Location = new System.Drawing.Point(12, 15);
            this.label_Time.Name = "label_Time";
            this.label_Time.Size = new System.Drawing.Size(150, 20);
            this.label_Time.Text = "Restart after update at:";
            // 
            // dateTimePicker_Time
            // 
            this.dateTimePicker_Time.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dateTimePicker_Time.Location = new System.Drawing.Point(168, 12);
            this.dateTimePicker_Time.Name = "dateTimePicker_Time";
            this.dateTimePicker_Time.ShowUpDown = true;
            this.dateTimePicker_Time.Size = new System.Drawing.Size(110, 20);
            // 
            // button_Ok
            // 
            this.button_Ok.Location = new System.Drawing.Point(112, 48);
            this.button_Ok.Name = "button_Ok";
            this.button_Ok.Size = new System.Drawing.Size(80, 28);
            this.button_Ok.Text = "OK";
            this.button_Ok.Click += new System.EventHandler(this.button_Ok_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(198, 48);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(80, 28);
            this.button_Cancel.Text = "Cancel";
            // 
            // FormUpdateSchedule
            // 
            this.AcceptButton = this.button_Ok;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(290, 88);
            this.Controls.Add(this.label_Time);
            this.Controls.Add(this.dateTimePicker_Time);
            this.Controls.Add(this.button_Ok);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpdateSchedule";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Device Update Schedule";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
