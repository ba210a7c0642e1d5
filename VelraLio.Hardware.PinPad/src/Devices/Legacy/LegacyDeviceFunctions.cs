/*
 * Gives each legacy device button handler a fixed integer code, numbered 1 to 22 in declaration
 * order with no gaps, so a handler can be named by number instead of by method.
 */
namespace VelraLio.Hardware.PinPad.Devices.Legacy
{
    internal enum LegacyDeviceFunctions
    {
        btnNewDeviceLoadLogoClick = 1,
        btnNewDeviceTestClick = 2,
        btnNewDeviceLoadFormsClick = 3,
        btnNewDeviceSlideShowClick = 4,
        goClick = 5,
        btn3101EditLogoClick = 6,
        btnHHP3100TestClick = 7,
        /// <summary>
        /// Button2Click and Button1Click keep their handler names as written; their codes are 8 and
        /// 22.
        /// </summary>
        Button2Click = 8,
        btnSC5000TestClick = 9,
        btn8500LoadLogoClick = 10,
        btn8500EditLogoClick = 11,
        btn8500TestClick = 12,
        btn8500LoadScriptClick = 13,
        btn8500SlideShowClick = 14,
        btn8501LoadLogoClick = 15,
        btnHHP8501TestClick = 16,
        btn8501LoadScriptClick = 17,
        btn8501SlideShowClick = 18,
        btn8810LoadLogoClick = 19,
        btn8810EditLogoClick = 20,
        btnHHP8810TestClick = 21,
        Button1Click = 22,
    }
}
