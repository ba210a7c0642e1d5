/*
 * One call that shows the load forms dialog and returns nothing.
 */
namespace VelraLio.Hardware.PinPad.UI.Interfaces
{
	interface IPinPadLoadForms
	{
        void ShowDialog();
    }
}
