/*
 * One call that turns an RBA version string into an integer.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico
{
    interface IIngenicoUtilities
    {
        int ParseRBAVersionNumber(string rbaVersionNumber);
    }
}
