using System;

namespace VelraLio.Hardware.PinPad.Devices
{
	/// <summary>
	/// This tells us what type of transaction is going to occur.  In versions of the low level code this was used for filters,
	/// and debit vs credit selection.  However, those functions are now all performed in managed code that's outside of the low
	/// level DLL.
	/// </summary>
	public enum TransactionTypes
	{
		/// <summary>
		/// The type of transaction to be performed has not yet been defined.
		/// </summary>
		Unknown					= -1,
		/// <summary>
		/// This is a purchase of goods or services using a debit card.
		/// </summary>
		DebitPurchase			= 0,
		/// <summary>
		/// This is a refund of goods or services using a debit card.
		/// </summary>
		DebitRefund				= 1,
		/// <summary>
		/// This requests the current batch summary from the gateway server.  This function is not available in VelraLio Edge 1.0.
		/// </summary>
		BatchInquiry			= 2,
		/// <summary>
		/// This is not used in Edge 1.0.
		/// </summary>
		DebitPurchaseCorrection = 3,
		/// <summary>
		/// This is not used in Edge 1.0.
		/// </summary>
		DebitRefundCorrection	= 4,
		/// <summary>
		/// This is a purchase of goods or services using a credit card.
		/// </summary>
		CreditPurchase			= 5,
		/// <summary>
		/// This is a refund of goods or services using a credit card.
		/// </summary>
		CreditRefund			= 6,
		/// <summary>
		/// This is a pre-authorization monetary hold on a credit card.
		/// </summary>
		CreditAuth				= 7,
		/// <summary>
		/// Pre-authorizations are not automatically captured against the gateway, in the event of a failed connection to the gateway
		/// we store these transactions and capture them offline later via polling or other methods.
		/// </summary>
		CreditOfflineCapture	= 8,
		/// <summary>
		/// This function is not used in Edge 1.0.
		/// </summary>
		KeyChange				= 9,
		/// <summary>
		/// A credit card void transaction is used to void a transaction that was processed the same day as the original transaction.  It 
		/// does not require that we know the amount of the transaction us process a void.  Posted transactions do not interact with the 
		/// balance that's applied against the transaction.
		/// </summary>
		CreditVoid				= 10,
		/// <summary>
		/// A debit card void transaction is used to void a transaction that was processed the same day as the original transaction.  It 
		/// does not require that we know the amount of the transaction us process a void.  Posted transactions do not interact with the 
		/// balance that's applied against the transaction.
		/// </summary>
		DebitVoid				= 11,
		/// <summary>
		/// The pre-authorization capture has been handled online, rather than waiting until we're offline and then capturing it later.
		/// This is the normal mode of operation that the VelraLio EDGE 1.0 solution will be using.
		/// </summary>
		CreditOnlineCapture		= 12,
		/// <summary>
		/// This function is not used in EDGE 1.0.
		/// </summary>
		CreditUpdate			= 13,
		/// <summary>
		/// This submits the current batch of transactions on the server to the gateway for processing.  This function is not available 
		/// in VelraLio EDGE 1.0.
		/// </summary>
		BatchSettlemnt			= 14,
		/// <summary>
		/// This is a health check transaction sent by the XWeb platform's health check script.  This transaction is only used to verify 
		/// connectivity between the XWeb PIN pad device and the XWeb gateway.
		/// </summary>
		OfflineHealthAuditTransaction = 16,
		/// <summary>
		/// Send a Balance Inquiery to a credit or debit card, US never implemented this and that's why it is saved for last.
		/// </summary>
		BalanceInquiry			= 17,
		/// <summary>
		/// If we have a health check agent, this is where the Health check should be implemented
		///</summary>
		GatewayHealthCheck		= 18,
		/// <summary>
		/// This is a Debit Purchase Void (Not correction no answer address, but void!)
		/// </summary>
		DebitPurchaseVoid		= 19,
		/// <summary>
		/// This is a Debit Refund Void (Not correction no answer address, but void!)
		/// </summary>
		DebitRefundVoid			= 20,
		/// <summary>
		/// This is a create transaction
		/// </summary>
		AliasCreateTransaction	= 21,

		/// <summary>
		/// Values from here on follow the sequence directly after AliasCreateTransaction; the
		/// number 15 is never assigned in this enum, so a cast of 15 yields no named member.
		/// </summary>
		Sale					= 22,

		/// <summary>
		/// EBT kinds occupy 23 to 25 as one contiguous block.
		/// </summary>
		EbtSale					= 23,
		
		EbtReturn				= 24,
		 
		EbtVoucherClear			= 25,

		/// <summary>
		/// A debit reversal is a separate value from DebitVoid (11) and from DebitPurchaseVoid
		/// (19).
		/// </summary>
		DebitReversal			= 26,

		/// <summary>
		/// Alias operations are not contiguous: create is 21 while delete, update and lookup are 27
		/// to 29.
		/// </summary>
		AliasDeleteTransaction	= 27,


		AliasUpdateTransaction	= 28,

		AliasLookupTransaction	= 29,

		/// <summary>
		/// Check operations occupy 30 to 35 as one contiguous block, mirroring the card-side sale,
		/// credit and alias kinds.
		/// </summary>
		CheckSale				= 30,

		CheckCredit				= 31,

		CheckVerification		= 32,

		CheckAliasCreate		= 33,

		CheckAliasDelete		= 34,

		CheckAliasLookup		= 35,

		/// <summary>
		/// This is the highest assigned value; adding a kind means taking 37 or above so existing
		/// stored numbers keep their meaning.
		/// </summary>
		LookupTransaction		= 36,

		/// <summary>
		/// A Canadian debit transaction the MAC uses debit-or-credit code "00" for.
		/// </summary>
		Credit					= 37,
		CreditChargeSale,
		CreditVoidByRetRef,
		CreditVoidByTransNo,
		CreditVoidByTransactionId,
		DebitAuthorizationCompletion,
		DebitAuthorizationCompletionForot,
		DebitMagstripeReversal,
		DebitVoidLast,
		ForceCredit,
		GiftCredit,
		GiftSale,
		IccGetCertificate,
		IccPinUpdate,
		IncrementalAuth,
		ManageParameters,
		PreAuthCompleteCop,
		PreAuthCompleteInquiry,
		PreAuthCompleteInquiryCop,
		PreAuthCompleteVoidInquiry,
		PreAuthCompleteVoidInquiryCop,
		RawDeviceDataRequest,
		RecurringSale,
		UsDebitForceReturn,
		UsDebitForceSale,
	}
}
