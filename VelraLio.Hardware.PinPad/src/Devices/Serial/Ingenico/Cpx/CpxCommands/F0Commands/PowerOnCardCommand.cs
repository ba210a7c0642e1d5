/*
 * Prepares an F0 request: driver 7, command 5, with a fixed 2000 ms timeout.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F0Commands
{
    internal class PowerOnCardCommand : LegacyBaseCommand
    {
        public bool Initialize()
        {
            Initialized = Initialize(7, 2000, 5);
            return Initialized;
        }
    }
}
