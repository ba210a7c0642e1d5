/*
 * Lists timing markers as an enum whose values come from declaration order, starting at 0, because
 * none is set explicitly.
 */
namespace Common.Utilities.Logging
{
    /// <summary>
    /// Markers are paired Start and Complete so elapsed time can be measured between them.
    /// </summary>
    internal enum TimingTags
    {
        /// <summary>
        /// GalviTratart is value 0, so default(TimingTags) reads as this marker; each later member
        /// is one more than the member above it.
        /// </summary>
        GalviTratart,
        VelraLioTransactionComplete,
        /// <summary>
        /// Each member ending in Start sits directly above its Complete partner, so the pair's
        /// values differ by one, e.g. Xl2TransactionStart is 4 and Xl2TransactionComplete is 5.
        /// </summary>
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
        /// These three markers have no Start or Complete pair and mark single points in time.
        /// </summary>
        PpdRbaSetAmount,
        PpdRbaSetPaymentType,
        PpdRbaSetTransactionType,
        /// <summary>
        /// InitDeviceStart is 21, because the eighteen members above the single markers take 0 to
        /// 17 and the three single markers take 18 to 20.
        /// </summary>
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
        CashBackPromptComplete,
        IndividualTransactionStarted,
        IndividualTransactionEnded,
        ApprovedBeforeQuickChipFinish,
        ApprovedAfterQuickChipFinish,
        MiddlewareTranResCannisterWrBegin,
        MiddlewareTranResCannisterWrEnd,
        FinishTransactionSent,
        FinishTransactionReceived,
        ProcessorProcessRequest,
        /// <summary>
        /// ProcessorResponseParsed is last, at 44; a marker added after it leaves every earlier
        /// value unchanged, while one inserted higher up shifts all the values that follow.
        /// </summary>
        ProcessorResponseParsed
    }
}
