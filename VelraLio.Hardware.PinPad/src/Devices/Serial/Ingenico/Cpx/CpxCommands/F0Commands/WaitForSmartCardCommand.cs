/*
 * Prepares an F0 request: driver 7, command 4, caller's timeout, which must lie within 0–120000
 * ms.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F0Commands
{
    internal class WaitForSmartCardCommand : LegacyBaseCommand
    {
        public bool Initialize(int timeout)
        {
            Initialized = Initialize(7, timeout, 4);
            return Initialized;
        }
    }
}
