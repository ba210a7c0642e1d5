using VelraLio.Hardware.PinPad.Devices;

namespace VelraLio.Hardware.PinPad.UI.Interfaces
{
	interface IPinPadStatus
	{
		/// <summary>
		/// Shows the status screen for the given operation and returns its result code, for example
		/// Cancelled when the operator cancels.
		/// </summary>
		ResponseCodes ShowScreen(Features operation);

        /// <summary>
        /// When suppressUi is true, the screen is meant to run without showing anything to the
        /// operator.
        /// </summary>
        void SetUiSupression(bool suppressUi);

        void UpdatePcSignature(string signatureFile);

        void DisableCancel();

        void EnableCancel();

        /// <summary>
        /// Set our window to closing
        /// </summary>
        void SetClosing();

        /// <summary>
        /// Clean up our resources so we don't consume nearly as much memory
        /// </summary>
        void Dispose();
	}
}
