/*
 * Prepares an F0 request: driver 7, command 4, with a fixed 60000 ms timeout.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F0Commands
{
    internal class DetectCardCommand : LegacyBaseCommand
    {
        public bool Initialize()
        {
            Initialized = Initialize(7, 60000, 4);
            return Initialized;
        }
    }
}
