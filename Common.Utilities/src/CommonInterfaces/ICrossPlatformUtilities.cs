/*
 * Declares a message box, an open-file dialog and a device-port lookup. They use the
 * cross-platform result, icon and button enums instead of Windows Forms types.
 */
using System.Collections.Generic;
using Common.Utilities.CommonImplementations;

namespace Common.Utilities.CommonInterfaces
{
    internal interface ICrossPlatformUtilities
    {
        /// <summary>
        /// By default the box shows an information icon and a single OK button.
        /// </summary>
        CrossPlatformDialogResults GenerateMessageBox(string message, string caption, CrossPlatformMessageBoxIcon icon = CrossPlatformMessageBoxIcon.Information, CrossPlatformMessageBoxButtons buttons = CrossPlatformMessageBoxButtons.Ok);
        Dictionary<string, string> GetCrossPlatformDevicePort();
        CrossPlatformDialogResults ShowOpenFileDialog(out string fileName, string fileFormat);
    }
}
