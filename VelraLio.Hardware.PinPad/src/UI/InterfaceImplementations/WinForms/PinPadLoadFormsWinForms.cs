/*
 * Shows the load-forms form modally after registering its window handle with the tracker.
 */
using Common.Utilities.Helper;

namespace VelraLio.Hardware.PinPad.UI.InterfaceImplementations.WinForms
{
    class PinPadLoadFormsWinForms : Interfaces.IPinPadLoadForms
    {
        public void ShowDialog()
        {
            var form = new FormLoadForms();
            WinFormHandleTracker.SetWindowHandle(form.Handle);
            form.ShowDialog();
        }
    }
}
