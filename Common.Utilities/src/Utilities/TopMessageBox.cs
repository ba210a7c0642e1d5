using System.Windows.Forms;

namespace Common.Utilities.Utilities
{
    /// <summary>
    /// Shows a message box above every other window, owned by an invisible top-most form, so it
    /// can't open behind the window that asked for it.
    /// </summary>
    internal static class TopMessageBox
    {
        public static DialogResult Show(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (var owner = new Form { TopMost = true, ShowInTaskbar = false })
            {
                return MessageBox.Show(owner, message, caption, buttons, icon);
            }
        }
    }
}
