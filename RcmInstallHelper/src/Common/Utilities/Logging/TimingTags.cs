/*
 * Names the points in a transaction and device workflow that timing log entries can mark. Most
 * members come as a Start and a Complete pair that bracket one step.
 */
namespace Common.Utilities.Logging
{
    internal enum TimingTags
    {
        /// <summary>
        /// Members take implicit values from zero in declaration order. Inserting, removing or
        /// reordering a member changes the number that any stored or compared value refers to.
        /// </summary>
        GalviTratart,
        VelraLioTransactionComplete,
        RcmTransactionStart,
        RcmTransactionComplete,
        Xl2TransactionStart,
        Xl2TransactionComplete,
        PpdEmvStartTransactionStart,
        PpdEmvStartTransactionComplete,
        PpdEmvCompleteTransactionStart,
        PpdEmvCompleteTransactionComplete,
        PpdSignatureStart,
        PpdSignatureComplete,
        PpdRbaInternalStartEMVStart,
        PpdRbaInternalStartEMVComplete,
        PpdRbaInternalCompleteEMVStart,
        PpdRbaInternalCompleteEMVComplete,
        PpdRbaCloseEMVSessionStart,
        PpdRbaCloseEMVSessionComplete,
        /// <summary>
        /// PpdRbaSetAmount, PpdRbaSetPaymentType and PpdRbaSetTransactionType have no Start or
        /// Complete partner, so each marks a single point.
        /// </summary>
        PpdRbaSetAmount,
        PpdRbaSetPaymentType,
        PpdRbaSetTransactionType,
        InitDeviceStart,
        InitDeviceComplete,
        CardInsertionStart,
        CardInsertionComplete,
        CardRemovalStart,
        CardRemovalComplete,
        ApprovalMessageStart,
        ApprovalMessageComplete,
        GatewayProcessTransactionStart,
        GatewayProcessTransactionComplete,
        WaitForAmountConfirmationPinEntryStart,
        WaitForAmountConfirmationPinEntryComplete,
        CashBackPromptStart,
        CashBackPromptComplete
    }
}
