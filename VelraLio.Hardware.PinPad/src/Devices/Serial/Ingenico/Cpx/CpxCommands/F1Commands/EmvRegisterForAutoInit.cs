/*
 * Prepares an F1 RegisterForAutoInit request with sequence 0, no status byte and no payload.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F1Commands
{
    internal class EmvRegisterForAutoInit : EmvBaseCommand
    {
        public bool Initialize()
        {
            return Initialize(CpxEmvCommands.RegisterForAutoInit);
        }
    }
}
