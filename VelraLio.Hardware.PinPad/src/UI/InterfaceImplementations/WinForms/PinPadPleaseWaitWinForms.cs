/*
 * Wraps a non-modal please-wait form. SetupForm must run first; until then Show and Close do
 * nothing.
 */
using Common.Utilities.Helper;

namespace VelraLio.Hardware.PinPad.UI.InterfaceImplementations.WinForms
{
    class PinPadPleaseWaitWinForms : Interfaces.IPinPadPleaseWait
    {
        #region private Members
        private FormPleaseWait _wait;
        #endregion

        #region Public Members
        public string Id { get; set; }
        #endregion
        #region Public Methods
        /// <summary>
        /// The message also becomes Id, and the form is built and its handle registered here.
        /// </summary>
        public void SetupForm(string message)
        {
            Id = message;

            _wait = new FormPleaseWait(message);
            WinFormHandleTracker.SetWindowHandle(_wait.Handle);
        }

        /// <summary>
        /// Show is non-modal and returns at once; the form stays up until Close is called.
        /// </summary>
        public void Show()
        {
            if (_wait == null) return;
            _wait.Show();
        }

        public void Close()
        {
            if (_wait == null) return;
            _wait.Close();
        }
        #endregion
    }
}
