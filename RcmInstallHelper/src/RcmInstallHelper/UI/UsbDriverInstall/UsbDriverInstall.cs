/*
 * Shows a USB driver install prompt through an injected UI object and reports whether the user
 * chose to install.
 */
namespace RcmInstallHelper.UI.UsbDriverInstall
{
    public class UsbDriverInstall
    {
        private readonly IUsbDriverInstallUi _usbDriverInstallUi;

        public UsbDriverInstall(IUsbDriverInstallUi usbDriverInstallUi)
        {
            _usbDriverInstallUi = usbDriverInstallUi;
        }

        public bool PromptForInstall()
        {
            _usbDriverInstallUi.PromptUser();
            // The flag is read after the prompt returns, so it holds the user's choice.
            return _usbDriverInstallUi.InstallDriver;
        }
    }
}
