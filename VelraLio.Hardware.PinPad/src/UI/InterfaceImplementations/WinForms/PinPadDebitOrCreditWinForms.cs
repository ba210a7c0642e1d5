/*
 * Shows the debit-or-credit dialog modally and converts its outcome to the cross-platform result
 * type.
 */
using Common.Utilities.Helper;
using static Common.Utilities.Utilities.CrossPlatformUtilities;

namespace VelraLio.Hardware.PinPad.UI.InterfaceImplementations.WinForms
{
    class PinPadDebitOrCreditWinForms : Interfaces.IPinPadDebitOrCredit
    {
        public CrossPlatformDialogResults Show()
        { 
            var form = new FormDebitOrCredit();
            // Reading Handle creates the window handle before the dialog opens, and the tracker
            // records it.
            WinFormHandleTracker.SetWindowHandle(form.Handle);
            // Only OK maps to Credit; every other result maps to Cancel.
            if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return CrossPlatformDialogResults.Cancel;

            return CrossPlatformDialogResults.Credit;
        }
    }
}
