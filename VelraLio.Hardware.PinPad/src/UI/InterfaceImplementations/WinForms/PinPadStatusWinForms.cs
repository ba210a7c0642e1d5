/*
 * Wraps a single FormPinPadStatus. It is created with the wrapper and reused by every call until
 * it is disposed.
 */
using Common.Utilities.Helper;
using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.UI.InterfaceImplementations.WinForms
{
    class PinPadStatusWinForms : Interfaces.IPinPadStatus
    {
        private FormPinPadStatus _status = new FormPinPadStatus();

        /// <summary>
        /// Registers the handle again on each call and returns the form's response code for the
        /// requested feature.
        /// </summary>
        public ResponseCodes ShowScreen(Features operation)
        {
            WinFormHandleTracker.SetWindowHandle(_status.Handle);
            return _status.ShowScreen(operation);
        }

        /// <summary>
        /// Only true has an effect: it disposes the form and drops the reference. False leaves the
        /// form as it is.
        /// </summary>
        public void SetUiSupression(bool suppressUi)
        {
            if(!suppressUi) return;
            if (_status == null) return;
            _status.Dispose();
            _status = null;
        }

        public void UpdatePcSignature(string signatureFile)
        {
            _status.UpdatePcSignature(signatureFile);
        }

        public void DisableCancel()
        {
            _status.DisableCancel();
        }

        public void EnableCancel()
        {
            _status.EnableCancel();
        }

        public void SetClosing()
        {
            _status.SetClosing();
        }

        /// <summary>
        /// The null check covers a form already dropped by SetUiSupression.
        /// </summary>
        public void Dispose()
        {
            _status?.Dispose();
        }
    }
}
