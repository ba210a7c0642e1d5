namespace Common.Utilities.CommonInterfaces
{
  using System.Windows.Forms;

  /// <summary>
  /// Shows a message box, so code that asks the user something can be tested without a window.
  /// </summary>
  internal interface IMessageBoxSerivce
  {
    /// <summary>
    /// An OK box with no caption or icon.
    /// </summary>
    DialogResult Show(string text);
    DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon);
  }
}
