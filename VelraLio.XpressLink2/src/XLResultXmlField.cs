/*
 * Holds the element names of the result XML as string constants, in three runs: general result
 * fields, Receipt_ fields, and account-related fields. Most names are upper case, but some are
 * mixed case and three begin with #. XML names are case-sensitive, so each name has to be written
 * and matched exactly as stored. Because the names are const, every use compiles in its own copy
 * of the text.
 */
using System;

/// <summary>
/// Hard coded xpress link's xml format
/// </summary>
internal static class XLResultXmlField
{
    public const String Account = "ACCOUNT";
    public const String Alias = "ALIAS";
    public const String ApprovedAmount = "APPROVEDAMOUNT";
    public const String ApprovalCode = "APPROVALCODE";
    /// <summary>
    /// AVSResponseCode and CardCodeResponse are mixed case, unlike the names around them, so an XML
    /// reader treats AVSRESPONSECODE as a different element.
    /// </summary>
    public const String AVSResponseCode = "AVSResponseCode";
    public const String CardCodeResponse = "CardCodeResponse";
    public const String BatchNo = "BATCHNO";
    public const String BatchAmount = "BATCHAMOUNT";
    public const String BatteryStatus = "BATTERYSTATUS";
    public const String BuildNo = "BUILDNO";
    public const String CardBalance = "CARDBALANCE";
    public const String CardType = "CARDTYPE";
    /// <summary>
    /// CARDBRAND is a prefix of CARDBRANDSHORT, so the two are told apart only by whole-name
    /// comparison.
    /// </summary>
    public const String CardBrand = "CARDBRAND";
    public const String CardBrandShort = "CARDBRANDSHORT";
    public const String CashBackAmount = "CASHBACKAMOUNT";
    /// <summary>
    /// The constant CardHolderName has a capital H, but its value CardholderName has a lowercase h;
    /// only the value's spelling matches in XML.
    /// </summary>
    public const String CardHolderName = "CardholderName";
    public const String ConfiguredDevice = "CONFIGUREDDEVICE";
    public const String ConfiguredDeviceName = "CONFIGUREDDEVICENAME";
    /// <summary>
    /// A constant named DateTime hides System.DateTime inside this class, so code added here must
    /// write System.DateTime to reach the type; the value itself is DATE_TIME, with an underscore.
    /// </summary>
    public const String DateTime = "DATE_TIME";
    public const String DebitOrCredit = "DEBITORCREDIT";
    public const String DedicatedFileName = "DEDICATEDFILENAME";
    public const String DeviceResult = "DEVICERESULT";       
    /// <summary>
    /// EMVTAGS and the receipt field Receipt_EMVTags are separate names with different text.
    /// </summary>
    public const String EmvTags = "EMVTAGS";
    public const String EmvTransaction = "EMVTRANSACTION";
    public const String ExpMonth = "EXPMONTH";
    public const String ExpYear = "EXPYEAR";
    public const String SignatureFileName = "SIGNATUREFILENAME";
    public const String HostResponseCode = "HOSTRESPONSECODE";
    public const String HostResponseDescription = "HOSTRESPONSEDESCRIPTION";
    public const String IIASTransaction = "IIASTRANSACTION";
    public const String Language = "LANGUAGE";
    public const String Mid = "MID";
    public const String PinKey = "PINKEY";
    public const String PinBlock = "PINBLOCK";
    public const String PromptFleetResult = "PROMPTFLEETRESULT";
    public const String ReceiptText = "RECEIPTTEXT";
    public const String Result = "RESULT";
    public const String ResultMsg = "RESULTMSG";
    public const String Supported = "SUPPORTED";
    public const String TipAmount = "TIPAMOUNT";
    public const String Track = "TRACK";
    public const String TransactionId = "TRANSACTIONID";
    public const String YesOrNo = "YESORNO";
    /// <summary>
    /// EntryType breaks the upper-case run and is written in mixed case.
    /// </summary>
    public const String EntryType = "EntryType";
    /// <summary>
    /// The # is part of each of these three names and must be kept when they are written or
    /// matched.
    /// </summary>
    public const String Debug = "#Debug";
    public const String PosSequenceNo = "#PosSequenceNo";
    public const String BankAccountType = "#BankAccountType";
    /// <summary>
    /// DeviceEncryptedData and EncryptedData differ only by the Device prefix and are separate
    /// fields.
    /// </summary>
    public const String DeviceEncryptedData = "DeviceEncryptedData";
    public const String EncryptedData = "EncryptedData";
    public const String MaskedCardNumber = "MaskedCardNumber";
    public const String ServiceCode = "ServiceCode";
    public const String CertificationID = "CERTIFICATIONID";
    public const String CardAdditionalDetails = "CardAdditionalDetails";
    /// <summary>
    /// The name and the value differ: CurrentUserRcmPort is written as RCMPORT.
    /// </summary>
    public const String CurrentUserRcmPort = "RCMPORT";
    public const String OrderID = "ORDERID";
    /// <summary>
    /// REFERENCEORDERID adds a REFERENCE prefix to ORDERID, and the two are separate fields.
    /// </summary>
    public const String ReferenceOrderID = "REFERENCEORDERID";

    /// <summary>
    /// The constant is named SerialNumer; its value SERIALNUMBER is the text that goes into the
    /// XML.
    /// </summary>
    public const String SerialNumer = "SERIALNUMBER";
    /// <summary>
    /// ReturnID is mixed case and is a separate name from Receipt_ReturnID in the receipt group.
    /// </summary>
    public const String ReturnID = "ReturnID";
    public const String RBAVersion = "RBAVERSION";
    public const String CAKeyVersion = "CAKEYVERSION";

    // Some using for receipt
    public const String ReceiptAccountType = "Receipt_AccountType";
    /// <summary>
    /// Every value in this receipt run begins with Receipt_ followed by a mixed-case word, unlike
    /// the upper-case names above.
    /// </summary>
    public const String ReceiptApplicationCryptogram = "Receipt_ApplicationCryptogram";
    public const String ReceiptApplicationIdentifier = "Receipt_ApplicationIdentifier";
    public const String ReceiptApplicationLabel = "Receipt_ApplicationLabel";
    public const String ReceiptApplicationPreferredName = "Receipt_ApplicationPreferredName";
    public const String ReceiptApplicationTransactionCounter = "Receipt_ApplicationTransactionCounter";
    public const String ReceiptApprovalCode = "Receipt_ApprovalCode";
    public const String ReceiptAuthorizationAgreement = "Receipt_AuthorizationAgreement";
    public const String ReceiptAuthorizationResponseCode = "Receipt_AuthorizationResponseCode";
    public const String ReceiptBatchNumber = "Receipt_BatchNumber";
    public const String ReceiptCallIssuer = "Receipt_CallIssuer";
    public const String ReceiptCardBalance = "Receipt_CardBalance";
    public const String ReceiptCardNumber = "Receipt_CardNumber";
    public const String ReceiptCardType = "Receipt_CardType";
    public const String ReceiptCashbackAmount = "Receipt_CashbackAmount";
    public const String ReceiptClerk = "Receipt_Clerk";
    public const String ReceiptCopyLabel = "Receipt_CopyLabel";
    public const String ReceiptDuplicate = "Receipt_Duplicate";
    public const String ReceiptEMVTags = "Receipt_EMVTags";
    public const String ReceiptEntryLegend = "Receipt_EntryLegend";
    /// <summary>
    /// The constant ReceiptEntryLineItems maps to Receipt_LineItems, without Entry, so the value
    /// cannot be derived from the name.
    /// </summary>
    public const String ReceiptEntryLineItems = "Receipt_LineItems";
    public const String ReceiptEntryMethod = "Receipt_EntryMethod";
    public const String ReceiptMerchantAddress = "Receipt_MerchantAddress";
    public const String ReceiptMerchantFooter = "Receipt_MerchantFooter";
    public const String ReceiptMerchantHeader = "Receipt_MerchantHeader";
    /// <summary>
    /// ID casing is not the same across this run: Receipt_MerchantID, Receipt_TransactionID and
    /// Receipt_ReturnID end in ID, while Receipt_OrderId ends in Id.
    /// </summary>
    public const String ReceiptMerchantId = "Receipt_MerchantID";
    public const String ReceiptMerchantLineItems = "Receipt_MerchantLineItems";
    public const String ReceiptMerchantName = "Receipt_MerchantName";
    public const String ReceiptMerchantPhone = "Receipt_MerchantPhone";
    public const String ReceiptMerchantPolicy = "Receipt_MerchantPolicy";
    public const String ReceiptOrderId = "Receipt_OrderId";
    public const String ReceiptOriginalAuthCode = "Receipt_OriginalAuthCode";
    public const String ReceiptPinVerificationText = "Receipt_PinVerificationText";
    public const String ReceiptReceiptNumber = "Receipt_ReceiptNumber";
    public const String ReceiptReturnID = "Receipt_ReturnID";
    public const String ReceiptSalesTax = "Receipt_SalesTax";
    public const String ReceiptSequenceNumber = "Receipt_SequenceNumber";
    public const String ReceiptSignatureLine = "Receipt_SignatureLine";
    public const String ReceiptSignatureText = "Receipt_SignatureText";
    public const String ReceiptSubtotal = "Receipt_Subtotal";
    public const String ReceiptTransactionStatusInformation = "Receipt_TransactionStatusInformation";
    public const String ReceiptTerminalVerificationResults = "Receipt_TerminalVerificationResults";
    public const String ReceiptTip = "Receipt_Tip";
    public const String ReceiptTotalAmount = "Receipt_TotalAmount";
    public const String ReceiptTransactionDateTime = "Receipt_TransactionDateTime";
    public const String ReceiptTransactionId = "Receipt_TransactionID";
    public const String ReceiptTransactionReferenceNumber = "Receipt_TransactionReferenceNumber";
    public const String ReceiptTransactionType = "Receipt_TransactionType";
    public const String ReceiptValidationCode = "Receipt_ValidationCode";
    public const String ReceiptVerbiage = "Receipt_Verbiage";

    // Xwebapi v0.6
    public const String Address1 = "ADDRESS1";
    /// <summary>
    /// This run returns to all upper case; RECEIPT and RECEIPTID share wording with the Receipt_
    /// names but are distinct strings.
    /// </summary>
    public const String Address2 = "ADDRESS2";
    public const String AuthKey = "AUTHKEY";
    public const String CompanyName = "COMPANYNAME";
    public const String CompanyNickname = "COMPANYNICKNAME";
    public const String DaysToPasswordExpiration = "DAYSTOPASSWORDEXPIRATION";
    public const String DuplicateCard = "DUPLICATECARD";
    public const String HasSignature = "HASSIGNATURE";
    public const String Industry = "INDUSTRY";
    public const String MaskedFederalTaxId = "MASKEDFEDERALTAXID";
    public const String NumberOfReceipts = "NUMBEROFRECEIPTS";
    public const String NumberOfSecurityQuestions = "NUMBEROFSECURITYQUESTIONS";
    public const String NumberOfTerminals = "NUMBEROFTERMINALS";
    public const String ProcessorTid = "PROCESSORTID";
    public const String Receipt = "RECEIPT";
    public const String ReceiptId = "RECEIPTID";
    /// <summary>
    /// RESPONSECODE and RESPONSEDESCRIPTION are separate fields from HOSTRESPONSECODE and
    /// HOSTRESPONSEDESCRIPTION, differing only by the HOST prefix.
    /// </summary>
    public const String ResponseCode = "RESPONSECODE";
    public const String ResponseDescription = "RESPONSEDESCRIPTION";
    public const String SecurityQuestion = "SECURITYQUESTION";
    public const String SecurityQuestionId = "SECURITYQUESTIONID";
    public const String SignatureFormat = "SIGNATUREFORMAT";
    public const String SignatureImage = "SIGNATUREIMAGE";
    public const String TerminalId = "TERMINALID";
    public const String TerminalName = "TERMINALNAME";
    public const String TerminalNickname = "TERMINALNICKNAME";
    public const String TerminalType = "TERMINALTYPE";
    public const String TransactionType = "TRANSACTIONTYPE";
    public const String UserRole = "USERROLE";
    public const String XWebId = "XWEBID";
    public const String SelectedResponse = "SELECTEDRESPONSE";
    public const String GatewayOfflineAmountLimit = "GATEWAYOFFLINEAMOUNTLIMIT";
    public const String GatewayStatus = "GATEWAYSTATUS";
    public const String OfflineEnrolled = "OFFLINEENROLLED";
    public const String OfflineHealthIpAddresses = "OFFLINEHEALTHIPADDRESSES";
    public const String VoiceAuthNumber = "VOICEAUTHNUMBER";
    /// <summary>
    /// OFFLINEVOICEAUTHNUMBER is a separate field from VOICEAUTHNUMBER and adds an OFFLINE prefix.
    /// </summary>
    public const String OfflineVoiceAuthNumber = "OFFLINEVOICEAUTHNUMBER";
}
