/*
 * Prepares an F1 OpenSessionRequest: sequence 0, no status byte, no payload.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F1Commands
{
    internal class EmvOpenSession : EmvBaseCommand
    {
        public bool Initialize()
        {
            return Initialize(CpxEmvCommands.OpenSessionRequest);
        }
    }
}
