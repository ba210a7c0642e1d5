/*
 * Wraps a Windows Forms SaveFileDialog, holding the settings in plain properties and copying them
 * onto the one reused dialog each time ShowDialog runs.
 */
using System;
using System.Windows.Forms;
using Common.Utilities.CommonInterfaces;

namespace Common.Utilities.CommonImplementations
{
    internal class SaveFileDialogImp : ISaveFileDialog, IDisposable
    {
        private readonly SaveFileDialog _dialog;
        public SaveFileDialogImp()
        {
            _dialog = new SaveFileDialog();
        }

        public bool AddExtension { get; set; }
        public string DefaultExt { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }

        public DialogResult ShowDialog()
        {
            _dialog.AddExtension = AddExtension;
            _dialog.DefaultExt = DefaultExt;
            _dialog.Filter = Filter;
            _dialog.InitialDirectory = InitialDirectory;
            var result = _dialog.ShowDialog();
            // FileName is written only here: the chosen path after OK, and null after any other
            // result. A FileName set before the call never reaches the dialog.
            FileName = result == DialogResult.OK ? _dialog.FileName : null;
            return result;
        }

        public void Dispose()
        {
            _dialog.Dispose();
        }
    }
}
