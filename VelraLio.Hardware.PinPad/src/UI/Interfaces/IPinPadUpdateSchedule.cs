/*
 * One call that shows the update schedule dialog and returns nothing.
 */
namespace VelraLio.Hardware.PinPad.UI.Interfaces
{
    interface IPinPadUpdateSchedule
    {
        void ShowDialog();
    }
}
