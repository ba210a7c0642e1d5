/*
 * One call that shows the slide show setup dialog and returns nothing.
 */
namespace VelraLio.Hardware.PinPad.UI.Interfaces
{
	interface IPinPadSlideShowSetup
	{
        void ShowDialog();
    }
}
