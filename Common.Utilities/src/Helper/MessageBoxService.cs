using System.Windows.Forms;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.Helper
{
    /// <summary>
    /// Shows a Windows Forms message box and returns the button the user pressed.
    /// </summary>
    internal class MessageBoxService : IMessageBoxSerivce
    {
        public DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
