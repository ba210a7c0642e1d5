/*
 * Prepares an F1 Version request: sequence 0, no status byte, no payload.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F1Commands
{
    internal class EmvVersion : EmvBaseCommand
    {
        public bool Initialize()
        {
            return Initialize(CpxEmvCommands.Version);
        }
    }
}
