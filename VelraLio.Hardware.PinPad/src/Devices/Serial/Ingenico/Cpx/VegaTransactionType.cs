/*
 * EMV transaction types numbered 0 to 8 by declaration order, with 255 as none.
 */
namespace VelraLio.Hardware.PinPad.Devices.Serial.Ingenico.Cpx
{
    enum VegaTransactionType
    {
        EMV_TRANSACTION_NONE = 255,
        EMV_PURCHASE = 0,
        EMV_PURCHASE_CORRECTION,
        EMV_PURCHASE_AND_CASHBACK,
        EMV_REFUND,
        EMV_REFUND_CORRECTION,
        EMV_PREAUTH,
        EMV_PREAUTH_COMPLETION,
        /// <summary>
        /// This is 7, equal to the seven types before it; EMV_CASH follows it as 8.
        /// </summary>
        MAX_N_EMV_TRANSACTION_TYPES,
        EMV_CASH
    }
}
