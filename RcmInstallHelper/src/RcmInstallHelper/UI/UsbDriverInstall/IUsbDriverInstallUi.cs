namespace RcmInstallHelper.UI.UsbDriverInstall
{
    /// <summary>
    /// Represents a prompt to the user
    /// for installing of signing of the 
    /// USB driver package 
    /// </summary>
    public interface IUsbDriverInstallUi
    {
        /// <summary>
        /// Is true when the device installation
        /// has been approved.
        /// </summary>
        bool InstallDriver { get; set; }

        /// <summary>
        /// Shows the prompt UI
        /// </summary>
        void PromptUser();
    }
}
