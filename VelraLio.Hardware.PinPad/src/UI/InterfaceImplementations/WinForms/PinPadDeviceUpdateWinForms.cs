/*
 * Shows the device update form modally after registering its window handle with the tracker.
 */
using Common.Utilities.Helper;

namespace VelraLio.Hardware.PinPad.UI.InterfaceImplementations.WinForms
{
    class PinPadDeviceUpdateWinForms : Interfaces.IPinPadDeviceUpdate
    {
        public void ShowDialog()
        {
            var form = new FormDeviceUpdate();
            WinFormHandleTracker.SetWindowHandle(form.Handle);
            form.ShowDialog();
        }
    }
}
