/*
 * Wraps the Bluetooth out-of-range dialog. The form is kept in a field so that IsDeviceInRange,
 * CloseDialog and Dispose can reach the one ShowDialog opened.
 */
using System.Windows.Forms;
using Common.Utilities.Helper;
using static Common.Utilities.Utilities.CrossPlatformUtilities;

namespace VelraLio.Hardware.PinPad.UI.InterfaceImplementations.WinForms
{
    class PinPadDeviceBtOutOfRangeWinForms : Interfaces.IPinPadDeviceBtOutOfRange
    {
        #region Private Members
        private Form_BtOutOfRange _form;
        private bool _isDeviceInRange;
        #endregion

        #region Public Methods
        /// <summary>
        /// The setter also enables or disables the form's retry button. Before ShowDialog has
        /// created a form, only the flag is stored.
        /// </summary>
        public bool IsDeviceInRange
        {
            get { return _isDeviceInRange; }
            set
            {
                _isDeviceInRange = value;
                _form?.EnableDisableRetryButton(_isDeviceInRange);
            }
        }

        /// <summary>
        /// Each call creates a new form. Only a Retry result maps to Retry; anything else maps to
        /// Cancel.
        /// </summary>
        public CrossPlatformDialogResults ShowDialog()
        {
            _form = new Form_BtOutOfRange();
            WinFormHandleTracker.SetWindowHandle(_form.Handle);
            if (_form.ShowDialog() != DialogResult.Retry)
                return CrossPlatformDialogResults.Cancel;

            return CrossPlatformDialogResults.Retry;
        }

        /// <summary>
        /// Does nothing if ShowDialog was never called.
        /// </summary>
        public void Dispose()
        {
            _form?.Dispose();
        }

        public void CloseDialog()
        {
            _form?.Close();
        }
        #endregion
    }
}
