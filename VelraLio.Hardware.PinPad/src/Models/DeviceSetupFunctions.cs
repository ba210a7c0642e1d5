/*
 * The values are powers of two, so they can be combined bitwise; LoadForms | TestDevice is 10.
 */
namespace VelraLio.Hardware.PinPad.Models
{
    public enum DeviceSetupFunctions
    {
        DeviceUpdate = 1,
        LoadForms = 2,
        LoadSettings = 4,
        TestDevice = 8
    }
}
