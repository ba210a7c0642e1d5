/*
 * Confirmation codes held as character values, for example 'A' is 65.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Rba
{
    enum RbaEmvConfirmationResponseCodes
    {
        Approved = 'A',
        Declined = 'D',
        Completed = 'C',
        ErrorOrIncomplete = 'E',
        NotSetYet = '0'
    }
}
