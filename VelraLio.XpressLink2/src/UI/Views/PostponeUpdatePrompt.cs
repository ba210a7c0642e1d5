/*
 * Builds a fixed-layout modal dialog from a PostponeUpdatePromptModel, taking its title and header
 * texts from PostponeDialogTextBuilder and offering three radio buttons plus a date and time
 * picker. The caller shows it through IPostponeUpdatePrompt.ShowDialog and then reads the choice
 * through the Checked and schedule properties. Those properties read the live controls at the
 * moment they are called rather than a copy taken when the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Common.Data.Utilities.DeviceUpdateRequest;
using VelraLio.XpressLink2.Helper;
using VelraLio.XpressLink2.Models;
using VelraLio.XpressLink2.UI.Interfaces;

namespace VelraLio.XpressLink2.UI.Views
{
    /// <summary>
    /// Tells the user that a device update is due and asks when to load it: after this
    /// transaction, at a chosen time, or manually later. Loading manually is offered only while
    /// postponements remain.
    /// </summary>
    internal class PostponeUpdatePrompt : Form, IPostponeUpdatePrompt
    {
        private readonly RadioButton _afterTransaction;
        private readonly RadioButton _onDate;
        private readonly RadioButton _manually;
        private readonly DateTimePicker _scheduleDateTime;

        public UpdateType Type { get; private set; }
        /// <summary>
        /// Each property reads its control when called. The three radio buttons sit directly on the
        /// form, so Windows Forms keeps at most one of them checked.
        /// </summary>
        public bool UpdateAfterTransChecked { get { return _afterTransaction.Checked; } }
        public bool UpdateOnDateChecked { get { return _onDate.Checked; } }
        public bool UpdateManuallyChecked { get { return _manually.Checked; } }
        public DateTime UpdateScheduleDateTime { get { return _scheduleDateTime.Value; } }

        public PostponeUpdatePrompt(PostponeUpdatePromptModel model)
        {
            Type = model.UpdateType;
            var text = new PostponeDialogTextBuilder(model);

            Text = text.Title;
            Icon = Properties.Resources.RCM_Logo_32x32;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            ClientSize = new Size(440, 250);

            var header = new Label { Text = text.HeaderText, Location = new Point(12, 12), Size = new Size(416, 64) };
            var subHeader = new Label { Text = text.SubHeaderText, Location = new Point(12, 80), Size = new Size(416, 20) };
            _afterTransaction = new RadioButton { Text = "Load after this transaction", Location = new Point(24, 106), Size = new Size(400, 22) };
            _onDate = new RadioButton { Text = "Load on:", Location = new Point(24, 134), Size = new Size(90, 22) };
            // The picker starts at the time the dialog was built and no MinDate is set here, so
            // UpdateScheduleDateTime can return a time that has already passed.
            _scheduleDateTime = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd HH:mm", Location = new Point(120, 134), Size = new Size(160, 22), Value = DateTime.Now };
            // Math.Max only affects the label: a count of -2 shows as 0 postponements left.
            // Enabled uses the raw count, so 0 or less greys the option out, while 3 leaves it
            // selectable.
            _manually = new RadioButton
            {
                Text = string.Format("Load manually later ({0} postponements left)", Math.Max(model.PostponeCount, 0)),
                Location = new Point(24, 162),
                Size = new Size(400, 22),
                Enabled = model.PostponeCount > 0
            };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(353, 213), Size = new Size(75, 25) };
            Controls.AddRange(new Control[] { header, subHeader, _afterTransaction, _onDate, _scheduleDateTime, _manually, ok });
            AcceptButton = ok;
        }

        CrossPlatformDialogResults IPostponeUpdatePrompt.ShowDialog()
        {
            // Only the OK button yields OK. Closing the window any other way, such as with its
            // title-bar button, gives Cancel.
            return ShowDialog() == DialogResult.OK ? CrossPlatformDialogResults.Ok : CrossPlatformDialogResults.Cancel;
        }
    }
}
