using System.Diagnostics;
using System.IO;
using RcmInstallHelper.UI.UsbDriverInstall;

namespace RcmInstallHelper.Utilities
{
    /// <summary>
    /// Installs the USB driver for Ingenico pin pads from the XpressLink2 folder.
    /// </summary>
    internal class IngenicoUtilities
    {
        private readonly IUsbDriverInstallUi _usbDriverInstallUi;

        public IngenicoUtilities() : this(new UsbDriverInstallUi())
        {
        }

        public IngenicoUtilities(IUsbDriverInstallUi usbDriverInstallUi)
        {
            _usbDriverInstallUi = usbDriverInstallUi;
        }

        /// <summary>
        /// Runs PinPadDevice\Drivers\Ingenico\IngenicoUsbDriverSetup.exe under the folder, silently
        /// (/S) in a silent install, else after the user agrees. A missing installer is skipped, as
        /// the device update is. Returns whether the driver installer ran.
        /// </summary>
        public bool RunIngenicoUsbDriverInstall(string folderName, bool silentMode)
        {
            var setupPath = Path.Combine(folderName, @"PinPadDevice\Drivers\Ingenico", "IngenicoUsbDriverSetup.exe");
            if (!File.Exists(setupPath))
            {
                return false;
            }

            if (!silentMode && !new UsbDriverInstall(_usbDriverInstallUi).PromptForInstall())
            {
                return false;
            }

            using (var process = Process.Start(new ProcessStartInfo(setupPath, silentMode ? "/S" : string.Empty) { UseShellExecute = false }))
            {
                process?.WaitForExit();
            }
            return true;
        }
    }
}
