/*
 * A dialog that is shown, closed, and told whether the device is in range.
 */
namespace VelraLio.Hardware.PinPad.UI.Interfaces
{
    interface IPinPadDeviceBtOutOfRange
    {
        bool IsDeviceInRange { get; set; }

        CrossPlatformDialogResults ShowDialog();

        void CloseDialog();
    }
}
