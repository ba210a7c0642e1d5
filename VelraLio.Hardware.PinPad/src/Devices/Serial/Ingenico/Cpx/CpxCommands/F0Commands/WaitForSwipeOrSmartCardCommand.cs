/*
 * Prepares an F0 request: driver 5, command 3, caller's timeout, which must lie within 0–120000
 * ms.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F0Commands
{
    internal class WaitForSwipeOrSmartCardCommand : LegacyBaseCommand
    {
        public bool Initialize(int timeout)
        {
            Initialized = Initialize(5, timeout, 3);
            return Initialized;
        }
    }
}
