/*
 * Implements the user prompts with Windows Forms message boxes; AskUser returns true only when the
 * user clicks Yes.
 */
namespace NORNEZA.Services.Host.Dependancies
{
    using System.Windows.Forms;
    using NORNEZA.Services.Host.Interfaces;

    public class WindowsFormsUserInterface : IUserInterface
    {
        public void NotifyUser(string message, string title)
        {
            MessageBox.Show(message, title, MessageBoxButtons.OK);
        }

        public bool AskUser(string message, string title)
        {
            return MessageBox.Show(message, title, MessageBoxButtons.YesNo) == DialogResult.Yes;
        }
    }
}
