/*
 * Lists the transaction, device, account and check function types of the XML format as string
 * constants. Each value is distinct, so mapping text back to a constant is unambiguous. Values are
 * const, so the compiler copies the text into every use, and a changed value takes effect only in
 * code rebuilt against it. Where a constant's name and value differ, only the value is the text of
 * the format.
 */
using System;

/// <summary>
/// Hard coded xpress link's xml format
/// </summary>
internal static class XLParamTranType
{
    /// <summary>
    /// Most values in this first group begin with the XLMidType Credit or Debit text followed by an
    /// action; for example, CreditSale is CREDIT plus SALE.
    /// </summary>
    public const string DebitKeyChange = "DEBITKEYCHANGE";
    public const string CreditAuth = "CREDITAUTH";
    public const string CreditOfflineCapture = "CREDITOFFLINECAPTURE";
    public const string CreditOnlineCapture = "CREDITONLINECAPTURE";
    public const string CreditSale = "CREDITSALE";
    public const string CreditUpdate = "CREDITUPDATE";
    public const string CreditReturn = "CREDITRETURN";
    public const string CreditVoid = "CREDITVOID";
    public const string DebitSale = "DEBITSALE";
    public const string DebitReturn = "DEBITRETURN";
    public const string DebitSaleVoid = "DEBITSALEVOID";
    public const string DebitReturnVoid = "DEBITRETURNVOID";
    public const string DebitReversal = "DEBITREVERSAL";
    public const string DebitPurchaseCorrection = "DEBITPURCHASECORRECTION";
    public const string DebitReturnCorrection = "DEBITRETURNCORRECTION";
    public const string DebitVoid = "DEBITVOID";
    /// <summary>
    /// The name and the value differ here: BatchSettlement is BATCHSETTLE, so text must be built
    /// from the value, not from the name.
    /// </summary>
    public const string BatchSettlement = "BATCHSETTLE";
    public const string BatchInquiry = "BATCHINQUIRY";
    public const string OfflineHealthAudit = "OFFLINEHEALTHAUDIT";
    public const string GatewayHealthCheckTransaction = "GATEWAYHEALTHCHECKTRANSACTION";
    /// <summary>
    /// SALE carries no CREDIT or DEBIT prefix, so it is a separate value from CREDITSALE and
    /// DEBITSALE.
    /// </summary>
    public const string Sale = "SALE";
    public const string AliasCreate = "ALIASCREATE";
    public const string AliasUpdate = "ALIASUPDATE";
    public const string AliasDelete = "ALIASDELETE";
    public const string AliasLookup = "ALIASLOOKUP";
    public const string GetCertificationId = "GETCERTIFICATIONID";
    public const string EbtSaleTransaction = "EBTSALETRANSACTION";
    public const string EbtReturnTransaction = "EBTRETURNTRANSACTION";
    public const string EbtVoucherClearTransaction = "EBTVOUCHERCLEARTRANSACTION";
    /// <summary>
    /// Declared with String rather than string; both are System.String, and this is the only use
    /// that needs the using System directive.
    /// </summary>
    public const String LookupTransaction = "LOOKUPTRANSACTION";

    // Pin pad device functions
    public const string PpdClose = "PPDCLOSE";
    /// <summary>
    /// Every value in this device group starts with PPD except SupportsFeature, whose value
    /// SUPPORTSFEATURE has no prefix.
    /// </summary>
    public const string PpdDisplayText = "PPDDISPLAYTEXT";
    public const string PpdDisplayScrollingText = "PPDDISPLAYSCROLLINGTEXT";
    public const string PpdEditSetup = "PPDEDITSETUP";
    public const string PpdGetConfiguredDevice = "PPDGETCONFIGUREDDEVICE";
    public const string PpdClearConfiguredDevice = "PPDCLEARCONFIGUREDDEVICE";
    public const string PpdGetDeviceMid = "PPDGETDEVICEMID";
    public const string PpdGetDeviceName = "PPDGETDEVICENAME";
    public const string PpdGetResultMessage = "PPDGETRESULTMESSAGE";
    public const string PpdPromptDebitOrCredit = "PPDPROMPTDEBITORCREDIT";
    public const string PpdPromptFleet = "PPDPROMPTFLEET";
    public const string PpdPromptSignature = "PPDPROMPTSIGNATURE";
    public const string PpdPromptTip = "PPDPROMPTTIP";
    /// <summary>
    /// PPDPROMPTTIP is a prefix of PPDPROMPTTIPEX, so only whole-string comparison keeps the two
    /// apart.
    /// </summary>
    public const string PpdPromptTipEx = "PPDPROMPTTIPEX";
    public const string PpdPromptYesNo = "PPDPROMPTYESNO";
    public const string PpdReset = "PPDRESET";
    public const string SupportsFeature = "SUPPORTSFEATURE";
    public const string PpdPromptCardSwipe = "PPDPROMPTCARDSWIPE";
    public const string PpdPromptSecureCardSwipe = "PPDPROMPTSECURECARDSWIPE";
    public const string PpdPromptDebitPin = "PPDPROMPTDEBITPIN";
    public const string PpdPromptManualCardData = "PPDPROMPTMANUALCARDDATA";
    public const string PpdPromptMultipleChoiceQuestion = "PPDPROMPTMULTIPLECHOICEQUESTION";
    public const string PpdPromptMultipleChoiceSurvey = "PPDPROMPTMULTIPLECHOICESURVEY";
    public const string PpdApplyDeviceConfiguration = "PPDAPPLYDEVICECONFIGURATION";
    public const string PpdGetSerialNumber = "PPDGETSERIALNUMBER";

    // Web account functions
    public const string EmailUserId = "XWEBEMAILUSERID";
    /// <summary>
    /// Every value in this group carries an XWEB prefix that the constant names leave out; for
    /// example, GetReceipt is XWEBGETRECEIPT.
    /// </summary>
    public const string GetReceipt = "XWEBGETRECEIPT";
    /// <summary>
    /// XWEBGETRECEIPT is a prefix of XWEBGETRECEIPTIDS, so, as with the tip pair, only whole-string
    /// matching tells them apart.
    /// </summary>
    public const string GetReceiptIDs = "XWEBGETRECEIPTIDS";
    public const string GetSecurityQuestions = "XWEBGETSECURITYQUESTIONS";
    public const string OfflineProcessingAgreement = "XWEBOFFLINEPROCESSINGAGREEMENT";
    public const string QueryUser = "XWEBQUERYUSER";
    public const string ResetPassword = "XWEBRESETPASSWORD";
    public const string SetCompanyNickname = "XWEBSETCOMPANYNICKNAME";
    public const string SetTerminalNickname = "XWEBSETTERMINALNICKNAME";
    public const string UpdateUserCredentials = "XWEBUPDATEUSERCREDENTIALS";

    /// <summary>
    /// The values drop the Menu suffix of the constant names, giving SHOWABOUT and SHOWHELP.
    /// </summary>
    public const string ShowAboutMenu = "SHOWABOUT";
    public const string ShowHelpMenu = "SHOWHELP";
    /// <summary>
    /// The value orders its words differently from the constant name, as GETRCMCURRENTUSERPORT.
    /// </summary>
    public const string GetRcmCurrentUserPort = "GETRCMCURRENTUSERPORT";
    /// <summary>
    /// Both debug values keep the PPD prefix even though their constant names start with Debug.
    /// </summary>
    public const string DebugGetRBAVersion = "PPDDEBUGGETRBAVERSION";
    public const string DebugGetCAKeyVersion = "PPDDEBUGGETCAKEYVERSION";
    /// <summary>
    /// ShowCashBack is the only mixed-case value here, so a case-sensitive comparison matches it
    /// only when spelled exactly as written.
    /// </summary>
    public const string ShowCashBack = "ShowCashBack";

    // Check functions
    public const string CheckAliasCreate = "CHECKALIASCREATE";
    /// <summary>
    /// All check values start with CHECK; the check alias values are distinct strings from
    /// ALIASCREATE, ALIASDELETE and ALIASLOOKUP above.
    /// </summary>
    public const string CheckAliasDelete = "CHECKALIASDELETE";
    public const string CheckAliasLookup = "CHECKALIASLOOKUP";
    public const string CheckCredit = "CHECKCREDIT";
    public const string CheckSale = "CHECKSALE";
    public const string CheckVerification = "CHECKVERIFICATION";

    //For Transaction Status Update
    public const string TransactionStatusUpdateTransaction = "TRNASACTIONSTATUSUPDATE";
}
