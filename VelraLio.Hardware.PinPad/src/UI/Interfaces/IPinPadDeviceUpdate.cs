/*
 * One call that shows the device update dialog and returns nothing.
 */
namespace VelraLio.Hardware.PinPad.UI.Interfaces
{
	interface IPinPadDeviceUpdate
	{
        void ShowDialog();
    }
}
