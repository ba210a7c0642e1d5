/*
 * Shows a modal question with a picture and Yes and No buttons, and maps the Windows Forms result
 * onto CrossPlatformDialogResults for IEmvCardPrompt callers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VelraLio.XpressLink2.UI.Interfaces;

namespace VelraLio.XpressLink2.UI.Views
{
    /// <summary>
    /// A question with Yes and No buttons; any way of closing other than Yes or No reads as Cancel.
    /// </summary>
    internal class YesNoPrompt : Form, IEmvCardPrompt
    {
        public YesNoPrompt(string caption, string question, Image image)
        {
            Text = caption;
            Icon = Properties.Resources.RCM_Logo_32x32;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            ClientSize = new Size(380, 130);

            // A null image falls back to the question icon resource, so a caller passing null
            // still gets a picture.
            var picture = new PictureBox { Image = image ?? Properties.Resources.MB_ICONQUESTION, Location = new Point(12, 12), Size = new Size(48, 48), SizeMode = PictureBoxSizeMode.Zoom };
            var label = new Label { Text = question, Location = new Point(72, 12), Size = new Size(296, 64) };
            var yes = new Button { Text = "&Yes", DialogResult = DialogResult.Yes, Location = new Point(212, 92), Size = new Size(75, 25) };
            var no = new Button { Text = "&No", DialogResult = DialogResult.No, Location = new Point(293, 92), Size = new Size(75, 25) };
            Controls.AddRange(new Control[] { picture, label, yes, no });
            // Enter presses Yes and Escape presses No, so only closing the window by other means,
            // such as its title-bar button, reaches the Cancel case below.
            AcceptButton = yes;
            CancelButton = no;
        }

        CrossPlatformDialogResults IEmvCardPrompt.ShowDialog()
        {
            switch (ShowDialog())
            {
                case DialogResult.Yes:
                    return CrossPlatformDialogResults.Yes;
                case DialogResult.No:
                    return CrossPlatformDialogResults.No;
                default:
                    return CrossPlatformDialogResults.Cancel;
            }
        }
    }
}
