using System.Windows.Forms;

namespace RcmInstallHelper.UI.UsbDriverInstall
{
    /// <summary>
    /// Asks with a message box whether the Ingenico USB driver is installed.
    /// </summary>
    public class UsbDriverInstallUi : IUsbDriverInstallUi
    {
        public bool InstallDriver { get; set; }

        public void PromptUser()
        {
            InstallDriver = MessageBox.Show(
                "Install the Ingenico USB driver? It is needed for Ingenico pin pads connected by USB. Windows may ask you to trust the driver's publisher.",
                "Ingenico USB Driver", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }
    }
}
