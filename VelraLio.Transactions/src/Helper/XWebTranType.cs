/*
 * Names every transaction kind in one enum, covering credit, debit, EBT, batch, alias, recurring,
 * key retrieval, health check, BIN lookup, check and gift operations. Members get implicit values
 * counting up from zero in the order listed.
 */
namespace VelraLio.Transactions.Helper
{
    internal enum XWebTranType
    {
        CreditSaleTransaction,
        CreditAuthTransaction,
        CreditCaptureTransaction,
        CreditVoidTransaction,
        CreditReturnTransaction,
        CreditUpdateTransaction,
        DebitSaleTransaction,
        DebitReturnTransaction,
        DebitVoidTransaction,
        EBTSaleTransaction,
        EBTReturnTransaction,
        EBTVoucherClearTransaction,
        BatchRequestTransaction,
        AliasCreateTransaction,
        AliasUpdateTransaction,
        AliasLookupTransaction,
        AliasDeleteTransaction,
        RecurringCreateTransaction,
        RecurringUpdateTransaction,
        RecurringLookupTransaction,
        RecurringCancelTransaction,
        RecurringPaymentsReportTransaction,
        PublicKeyRetrievalTransaction,
        DebitKeyChange,
        BatchTransaction,
        EmvCAKeyRetrievalTransaction,
        DebitUpdateTransaction,
        OfflineHealthAuditTransaction,
        GatewayHealthCheckTransaction,
        BINLookupTransaction,
        /// <summary>
        /// Unknown sits mid-list rather than first, so its value is 30, not zero; a
        /// default-initialised value of this type is CreditSaleTransaction.
        /// </summary>
        Unknown,
        TransactionStatusUpdate,
        CheckSaleTransaction,
        CheckCreditTransaction,
        CheckVerificationTransaction,
        CheckAliasCreateTransaction,
        CheckAliasDeleteTransaction,
        CheckAliasLookupTransaction,
		/// <summary>
		/// Values depend on position, so adding a member here or above renumbers every member after
		/// it, the gift entries included.
		/// </summary>
		LookupTransaction,
        /// <summary>
        /// Gift card types XpressLink2 compares TRANSACTIONTYPE with; they have no entry in
        /// XWebTypeStrings and are never sent.
        /// </summary>
        GiftActivation,
        GiftBalanceInquiry,
        GiftDeactivation
    }
}
