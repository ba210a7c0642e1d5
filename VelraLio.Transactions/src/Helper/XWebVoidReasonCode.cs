namespace VelraLio.Transactions.Helper
{
    internal enum XWebVoidReasonCode
    {
        /// <summary>
        /// Credit and debit reasons are separate members; choose the one matching the tender being
        /// voided.
        /// </summary>
        CreditPurchaseCustomerCanceled,
        CreditPurchaseErrorAtTerminalReversal,
        CreditTimeout,
        DebitPurchaseCustomerCanceled,
        DebitRefundCustomerCanceled,
        DebitTimeout,
        DebitCardConcentrator,
        DebitCardMACError,
        DebitCardErrorAtTerminalReversal,
        /// <summary>
        /// Unknown is last, so an unset value defaults to CreditPurchaseCustomerCanceled.
        /// </summary>
        Unknown,
        /// <summary>
        /// Reasons XpressLink2 gives for its own voids; they have no code in XWebTypeStrings, so
        /// no reason code is sent for them.
        /// </summary>
        AmountCorrection,
        AmountIncorrect,
        IncompleteTransaction,
        Mac_NotReceived,
        SystemMalfunction,
        Void
    }
}
