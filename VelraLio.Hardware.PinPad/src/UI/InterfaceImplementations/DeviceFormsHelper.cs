/*
 * Implements IDeviceFormsHelper with message boxes shown through the cross-platform Utility
 * helper.
 */
using System;
using System.Windows.Forms;
using static Common.Utilities.Utilities.CrossPlatformUtilities;
using VelraLio.Hardware.PinPad.UI.Interfaces;

namespace VelraLio.Hardware.PinPad.UI.InterfaceImplementations
{
    class DeviceFormsHelper : IDeviceFormsHelper
    {
        /// <summary>
        /// Warns during setup that new device forms must be loaded. It returns true only when the
        /// user answers Yes, and false for No or any other result.
        /// </summary>
        public bool ShowValidationPromptDurringSetup()
        {
            var result = Utility.GenerateMessageBox(
                "New forms are available for this device and must be loaded \nto complete the configuration.\n\nSelect 'Yes' to load the forms now.\nSelect 'No' to postpone.",
                "Device Forms", CrossPlatformMessageBoxIcon.Warning, CrossPlatformMessageBoxButtons.YesNo);
            return result == CrossPlatformDialogResults.Yes;
        }
        public bool ShowFormsUpdatePromptDurringTransactions()
        {
            throw new NotImplementedException();
        }
    }
}
