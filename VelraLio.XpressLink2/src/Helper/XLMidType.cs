/*
 * Holds the string constants for card kind values, transaction type names, result codes and result
 * field names, grouped into four static classes. Every value is a string, including the numeric
 * result codes, so matching against them is string equality, where case and punctuation count. The
 * field names mix upper case, mixed case, a Receipt_ prefix and a leading # on some entries, so a
 * value must be copied exactly as written here.
 */
namespace VelraLio.XpressLink2.Helper
{

	/// <summary>
	/// Two card kind values, both upper case, so a value read in another case will not match under
	/// ordinary string equality.
	/// </summary>
	internal static class XLMidType
	{
		public const string Credit = "CREDIT";
		public const string Debit = "DEBIT";
	}

	/// <summary>
	/// Transaction type names as upper-case strings. A value does not always spell out its
	/// identifier: BatchSettlement maps to BATCHSETTLE and ShowAboutMenu to SHOWABOUT, so search by
	/// value, not by name, when tracing incoming text.
	/// </summary>
	internal static class XLParamTranType
	{
		public const string DebitKeyChange = "DEBITKEYCHANGE";

		public const string CreditAuth = "CREDITAUTH";

		public const string CreditOfflineCapture = "CREDITOFFLINECAPTURE";

		public const string CreditOnlineCapture = "CREDITONLINECAPTURE";

		public const string CreditSale = "CREDITSALE";

		public const string CreditUpdate = "CREDITUPDATE";

		public const string CreditReturn = "CREDITRETURN";

		public const string CreditVoid = "CREDITVOID";

		/// <summary>
		/// Debit sale and debit return each have their own void value (DEBITSALEVOID,
		/// DEBITRETURNVOID), while credit has the single CREDITVOID.
		/// </summary>
		public const string DebitSale = "DEBITSALE";

		public const string DebitReturn = "DEBITRETURN";

		public const string DebitSaleVoid = "DEBITSALEVOID";

		public const string DebitReturnVoid = "DEBITRETURNVOID";

		public const string DebitReversal = "DEBITREVERSAL";

		public const string DebitPurchaseCorrection = "DEBITPURCHASECORRECTION";

		public const string DebitReturnCorrection = "DEBITRETURNCORRECTION";

		public const string BatchSettlement = "BATCHSETTLE";

		public const string BatchInquiry = "BATCHINQUIRY";

		public const string OfflineHealthAudit = "OFFLINEHEALTHAUDIT";

		public const string GatewayHealthCheckTransaction = "GATEWAYHEALTHCHECKTRANSACTION";

		/// <summary>
		/// SALE carries no card-kind prefix, unlike CREDITSALE and DEBITSALE; all three are
		/// distinct values.
		/// </summary>
		public const string Sale = "SALE";

		public const string AliasCreate = "ALIASCREATE";
		public const string GetCertificationId = "GETCERTIFICATIONID";

		/// <summary>
		/// The EBT values keep the TRANSACTION suffix in the value as well as in the identifier,
		/// unlike the credit and debit names.
		/// </summary>
		public const string EbtSaleTransaction = "EBTSALETRANSACTION";

		public const string EbtReturnTransaction = "EBTRETURNTRANSACTION";

		public const string EbtVoucherClearTransaction = "EBTVOUCHERCLEARTRANSACTION";

		/// <summary>
		/// Values in this group start with PPD. PPDPROMPTTIP is a prefix of PPDPROMPTTIPEX, so
		/// matching by StartsWith would catch both.
		/// </summary>
		public const string PpdClose = "PPDCLOSE";
		public const string PpdDisplayText = "PPDDISPLAYTEXT";
		public const string PpdDisplayScrollingText = "PPDDISPLAYSCROLLINGTEXT";
		public const string PpdEditSetup = "PPDEDITSETUP";
		public const string PpdGetConfiguredDevice = "PPDGETCONFIGUREDDEVICE";
		public const string PpdGetDeviceMid = "PPDGETDEVICEMID";
		public const string PpdGetDeviceName = "PPDGETDEVICENAME";
		public const string PpdGetResultMessage = "PPDGETRESULTMESSAGE";
		public const string PpdPromptDebitOrCredit = "PPDPROMPTDEBITORCREDIT";
		public const string PpdPromptFleet = "PPDPROMPTFLEET";
		public const string PpdPromptSignature = "PPDPROMPTSIGNATURE";
		public const string PpdPromptTip = "PPDPROMPTTIP";
		public const string PpdPromptTipEx = "PPDPROMPTTIPEX";
		public const string PpdPromptYesNo = "PPDPROMPTYESNO";
		public const string PpdReset = "PPDRESET";
		/// <summary>
		/// SupportsFeature sits among the Ppd names, but its value has no PPD prefix.
		/// </summary>
		public const string SupportsFeature = "SUPPORTSFEATURE";

		public const string PpdPromptCardSwipe = "PPDPROMPTCARDSWIPE";

		public const string PpdPromptSecureCardSwipe = "PPDPROMPTSECURECARDSWIPE";

		public const string PpdPromptDebitPin = "PPDPROMPTDEBITPIN";

		public const string PpdPromptManualCardData = "PPDPROMPTMANUALCARDDATA";

		/// <summary>
		/// From here the values carry an XWEB prefix that the identifiers lack, e.g. QueryUser is
		/// XWEBQUERYUSER.
		/// </summary>
		public const string EmailUserId = "XWEBEMAILUSERID";

		public const string GetReceipt = "XWEBGETRECEIPT";

		public const string GetReceiptIDs = "XWEBGETRECEIPTIDS";

		public const string GetSecurityQuestions = "XWEBGETSECURITYQUESTIONS";

		public const string OfflineProcessingAgreement = "XWEBOFFLINEPROCESSINGAGREEMENT";

		public const string QueryUser = "XWEBQUERYUSER";

		public const string ResetPassword = "XWEBRESETPASSWORD";

		public const string SetCompanyNickname = "XWEBSETCOMPANYNICKNAME";

		public const string SetTerminalNickname = "XWEBSETTERMINALNICKNAME";

		public const string UpdateUserCredentials = "XWEBUPDATEUSERCREDENTIALS";

		public const string ShowAboutMenu = "SHOWABOUT";

		public const string ShowHelpMenu = "SHOWHELP";
	}

	/// <summary>
	/// Result codes are decimal numbers held as strings. Matching needs the exact text, so "00"
	/// does not equal Success even though both parse to 0.
	/// </summary>
	internal static class XLResultCode
	{
		/// <summary>
		/// Success is the only code with value 0; every other constant in this class is non-zero.
		/// </summary>
		public const string Success = "0";

		public const string NotSupportedByDevice = "1";

		public const string CommError = "2";

		public const string Canceled = "3";

		public const string Fail = "4";

		public const string NoDeviceConfigured = "5";

		public const string DeviceNotConfigured = "6";

		public const string DeviceInitError = "7";

		public const string InvalidCardType = "8";

		public const string InvalidCcNumber = "9";

		public const string InvalidAmount = "10";

		public const string InvalidTrack2 = "11";

		public const string Declined = "12";

		/// <summary>
		/// The jump from 12 to 100 leaves 13 through 99 undefined, so a code in that range matches
		/// none of these constants.
		/// </summary>
		public const string MissingRequiredField = "100";

		public const string ImproperDataFormat = "101";
	}

	/// <summary>
	/// Field names for result data. Inside the region every value is upper case.
	/// </summary>
	internal static class XLResultXmlField
	{
		#region Request

		public const string Account = "ACCOUNT";

		public const string Alias = "ALIAS";

		public const string ApprovedAmount = "APPROVEDAMOUNT";

		public const string ApprovalCode = "APPROVALCODE";

		public const string BatchNo = "BATCHNO";

		public const string BatchAmount = "BATCHAMOUNT";

		public const string CardBalance = "CARDBALANCE";

		public const string CardType = "CARDTYPE";

		public const string CardBrand = "CARDBRAND";

		public const string CardBrandShort = "CARDBRANDSHORT";

		public const string CashBackAmount = "CASHBACKAMOUNT";

		public const string ConfiguredDevice = "CONFIGUREDDEVICE";

		public const string ConfiguredDeviceName = "CONFIGUREDDEVICENAME";

		/// <summary>
		/// The value is DATE_TIME with an underscore, the only one in the region; the identifier
		/// drops it.
		/// </summary>
		public const string DateTime = "DATE_TIME";

		public const string DebitOrCredit = "DEBITORCREDIT";

		public const string DedicatedFileName = "DEDICATEDFILENAME";

		public const string DeviceResult = "DEVICERESULT";

		public const string EmvTags = "EMVTAGS";

		public const string EmvTransaction = "EMVTRANSACTION";

		public const string ExpMonth = "EXPMONTH";

		public const string ExpYear = "EXPYEAR";

		public const string SignatureFileName = "SIGNATUREFILENAME";

		public const string HostResponseCode = "HOSTRESPONSECODE";

		public const string HostResponseDescription = "HOSTRESPONSEDESCRIPTION";

		public const string IIASTransaction = "IIASTRANSACTION";

		public const string Language = "LANGUAGE";

		public const string Mid = "MID";

		public const string PinKey = "PINKEY";

		public const string PinBlock = "PINBLOCK";

		public const string PromptFleetResult = "PROMPTFLEETRESULT";

		public const string ReceiptText = "RECEIPTTEXT";

		public const string Result = "RESULT";

		public const string ResultMsg = "RESULTMSG";

		public const string Supported = "SUPPORTED";

		public const string TipAmount = "TIPAMOUNT";

		public const string Track = "TRACK";

		public const string TransactionId = "TRANSACTIONID";

		public const string YesOrNo = "YESORNO";

		#endregion

		/// <summary>
		/// After the region the casing varies: EntryType, DeviceEncryptedData and the like are
		/// mixed case, the Receipt_ group keeps an underscore in its prefix, and the block from
		/// ADDRESS1 onward is upper case again.
		/// </summary>
		public const string EntryType = "EntryType";
		/// <summary>
		/// The # is part of the value for these three names, so a lookup that strips or omits it
		/// will miss these fields.
		/// </summary>
		public const string Debug = "#Debug";
		public const string PosSequenceNo = "#PosSequenceNo";
		public const string BankAccountType = "#BankAccountType";
		public const string DeviceEncryptedData = "DeviceEncryptedData";
		public const string EncryptedData = "EncryptedData";
		public const string MaskedCardNumber = "MaskedCardNumber";
		public const string ServiceCode = "ServiceCode";
		/// <summary>
		/// CertificationID sits among the mixed-case names, but its value is upper case.
		/// </summary>
		public const string CertificationID = "CERTIFICATIONID";
		public const string CardAdditionalDetails = "CardAdditionalDetails";
		/// <summary>
		/// Receipt_ identifiers drop the underscore and their values keep it.
		/// </summary>
		public const string ReceiptAccountType = "Receipt_AccountType";
		public const string ReceiptApplicationCryptogram = "Receipt_ApplicationCryptogram";
		public const string ReceiptApplicationIdentifier = "Receipt_ApplicationIdentifier";
		public const string ReceiptApplicationLabel = "Receipt_ApplicationLabel";
		public const string ReceiptApplicationPreferredName = "Receipt_ApplicationPreferredName";
		public const string ReceiptApplicationTransactionCounter = "Receipt_ApplicationTransactionCounter";
		public const string ReceiptApprovalCode = "Receipt_ApprovalCode";
		public const string ReceiptAuthorizationAgreement = "Receipt_AuthorizationAgreement";
		public const string ReceiptAuthorizationResponseCode = "Receipt_AuthorizationResponseCode";
		public const string ReceiptBatchNumber = "Receipt_BatchNumber";
		public const string ReceiptCallIssuer = "Receipt_CallIssuer";
		public const string ReceiptCardBalance = "Receipt_CardBalance";
		public const string ReceiptCardNumber = "Receipt_CardNumber";
		public const string ReceiptCardType = "Receipt_CardType";
		public const string ReceiptCashbackAmount = "Receipt_CashbackAmount";
		public const string ReceiptClerk = "Receipt_Clerk";
		public const string ReceiptCopyLabel = "Receipt_CopyLabel";
		public const string ReceiptDuplicate = "Receipt_Duplicate";
		public const string ReceiptEMVTags = "Receipt_EMVTags";
		public const string ReceiptEntryLegend = "Receipt_EntryLegend";
		/// <summary>
		/// ReceiptEntryLineItems maps to Receipt_LineItems, with no Entry, while
		/// ReceiptMerchantLineItems maps to Receipt_MerchantLineItems.
		/// </summary>
		public const string ReceiptEntryLineItems = "Receipt_LineItems";
		public const string ReceiptEntryMethod = "Receipt_EntryMethod";
		public const string ReceiptMerchantAddress = "Receipt_MerchantAddress";
		public const string ReceiptMerchantFooter = "Receipt_MerchantFooter";
		public const string ReceiptMerchantHeader = "Receipt_MerchantHeader";
		/// <summary>
		/// The value ends in MerchantID with a capital D while the identifier uses MerchantId;
		/// ReturnID and TransactionID below follow the same pattern.
		/// </summary>
		public const string ReceiptMerchantId = "Receipt_MerchantID";
		public const string ReceiptMerchantLineItems = "Receipt_MerchantLineItems";
		public const string ReceiptMerchantName = "Receipt_MerchantName";
		public const string ReceiptMerchantPhone = "Receipt_MerchantPhone";
		public const string ReceiptMerchantPolicy = "Receipt_MerchantPolicy";
		public const string ReceiptOrderId = "Receipt_OrderId";
		public const string ReceiptOriginalAuthCode = "Receipt_OriginalAuthCode";
		public const string ReceiptPinVerificationText = "Receipt_PinVerificationText";
		public const string ReceiptReceiptNumber = "Receipt_ReceiptNumber";
		public const string ReceiptReturnID = "Receipt_ReturnID";
		public const string ReceiptSalesTax = "Receipt_SalesTax";
		public const string ReceiptSequenceNumber = "Receipt_SequenceNumber";
		public const string ReceiptSignatureLine = "Receipt_SignatureLine";
		public const string ReceiptSignatureText = "Receipt_SignatureText";
		public const string ReceiptSubtotal = "Receipt_Subtotal";
		public const string ReceiptTransactionStatusInformation = "Receipt_TransactionStatusInformation";
		public const string ReceiptTerminalVerificationResults = "Receipt_TerminalVerificationResults";
		public const string ReceiptTip = "Receipt_Tip";
		public const string ReceiptTotalAmount = "Receipt_TotalAmount";
		public const string ReceiptTransactionDateTime = "Receipt_TransactionDateTime";
		public const string ReceiptTransactionId = "Receipt_TransactionID";
		public const string ReceiptTransactionReferenceNumber = "Receipt_TransactionReferenceNumber";
		public const string ReceiptTransactionType = "Receipt_TransactionType";
		public const string ReceiptValidationCode = "Receipt_ValidationCode";
		public const string ReceiptVerbiage = "Receipt_Verbiage";
		/// <summary>
		/// From here to the end the values are upper case with no separator, matching the style of
		/// the region block.
		/// </summary>
		public const string Address1 = "ADDRESS1";
		public const string Address2 = "ADDRESS2";
		public const string AuthKey = "AUTHKEY";
		public const string CompanyName = "COMPANYNAME";
		public const string CompanyNickname = "COMPANYNICKNAME";
		public const string DaysToPasswordExpiration = "DAYSTOPASSWORDEXPIRATION";
		public const string HasSignature = "HASSIGNATURE";
		public const string Industry = "INDUSTRY";
		public const string MaskedFederalTaxId = "MASKEDFEDERALTAXID";
		public const string NumberOfReceipts = "NUMBEROFRECEIPTS";
		public const string NumberOfSecurityQuestions = "NUMBEROFSECURITYQUESTIONS";
		public const string NumberOfTerminals = "NUMBEROFTERMINALS";
		public const string ProcessorTid = "PROCESSORTID";
		public const string Receipt = "RECEIPT";
		public const string ReceiptId = "RECEIPTID";
		public const string ResponseCode = "RESPONSECODE";
		public const string ResponseDescription = "RESPONSEDESCRIPTION";
		public const string SecurityQuestion = "SECURITYQUESTION";
		public const string SecurityQuestionId = "SECURITYQUESTIONID";
		public const string SignatureFormat = "SIGNATUREFORMAT";
		public const string SignatureImage = "SIGNATUREIMAGE";
		public const string TerminalId = "TERMINALID";
		public const string TerminalName = "TERMINALNAME";
		public const string TerminalNickname = "TERMINALNICKNAME";
		public const string TerminalType = "TERMINALTYPE";
		public const string TransactionType = "TRANSACTIONTYPE";
		public const string UserRole = "USERROLE";
		public const string XWebId = "XWEBID";
		public const string GatewayOfflineAmountLimit = "GATEWAYOFFLINEAMOUNTLIMIT";
		public const string GatewayStatus = "GATEWAYSTATUS";
		public const string OfflineEnrolled = "OFFLINEENROLLED";
		public const string OfflineHealthIpAddresses = "OFFLINEHEALTHIPADDRESSES";
		public const string VoiceAuthNumber = "VOICEAUTHNUMBER";
		/// <summary>
		/// OFFLINEVOICEAUTHNUMBER contains VOICEAUTHNUMBER as a substring, so matching with
		/// Contains or EndsWith would mix the two keys.
		/// </summary>
		public const string OfflineVoiceAuthNumber = "OFFLINEVOICEAUTHNUMBER";
	}
}
