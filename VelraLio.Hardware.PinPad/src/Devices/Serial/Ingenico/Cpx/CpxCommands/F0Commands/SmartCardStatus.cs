/*
 * Smart card command statuses with sparse explicit values; 250 means no card.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx.CpxCommands.F0Commands
{
    internal enum SmartCardStatus
    {
        Success = 0,
        TimedOut = 1,
        UnknownCommand = 4,
        NoCardPresent = 250
    }
}
