/*
 * EMV processing steps numbered 0 to 8 by declaration order, with 255 as the none value.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx
{
    enum VegaEmvStep
    {
        EMV_STEP_NONE = 255,
        EMV_LANGUAGE_SELECTION = 0,
        EMV_APP_SELECTION,
        EMV_INIT_CONTEXT,
        EMV_TRANSACTION_PREPARATION,
        EMV_DATA_AUTHENTICATION,
        EMV_CARDHOLDER_VERIFICATION,
        EMV_TRANSACTION_VALIDATION,
        EMV_ACTION_ANALYSIS,
        EMV_TRANSACTION_COMPLETION
    }
}
