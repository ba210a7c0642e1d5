namespace Common.Utilities.CommonInterfaces
{
  using System;
  using System.Windows.Forms;

  /// <summary>
  /// A save-file dialog whose settings can be set and tested without a window.
  /// </summary>
  internal interface ISaveFileDialog : IDisposable
  {
    bool AddExtension { get; set; }
    string DefaultExt { get; set; }
    string Filter { get; set; }
    string InitialDirectory { get; set; }
    /// <summary>
    /// The chosen file after ShowDialog returned OK.
    /// </summary>
    string FileName { get; }
    DialogResult ShowDialog();
  }
}
