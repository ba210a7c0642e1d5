/*
 * Internal class with only an empty constructor; it holds no state.
 */
namespace VelraLio.Hardware.PinPad.UI
{
    internal class UIModule
    {
        public UIModule()
        {
        }
    }
}
