/*
 * One call that shows the setup dialog and returns nothing.
 */
namespace VelraLio.Hardware.PinPad.UI.Interfaces
{
	interface IPinPadSetup
	{
        void ShowDialog();
    }
}
