/*
 * Holds the fixed string values the report code works with. These are two filter labels, the
 * transaction type codes, and the display texts for transaction detail types. The codes are
 * numeric text grouped in ranges by family. Every member is a public const string on an internal
 * static class, so each value is fixed at compile time and copied into each place that uses it.
 * Nothing here holds state or needs any call order.
 */
using System;
using System.Linq;

namespace Common.Data.Models.Reports
{
    /// <summary>
    /// This Class hold the Constant String values used for the Reports
    /// </summary>
    internal static class ReportConstants
    {
        // Filters... Avoid changing these values, as they are stored in db (migh be changed as part of db updater)
        public const string FilterDate = "Date Range";
        /// <summary>
        /// Like FilterDate, this label is matched against stored text. A change in spelling,
        /// spacing or case makes saved filters stop matching.
        /// </summary>
        public const string FilterBatch = "Batch Number(s)";
        
        //Transaction Types
        public const string XCDbTranType_CCPurchase = "1";
        /// <summary>
        /// Credit card codes run from "1" to "13" as text. Because they are strings, "10" sorts
        /// before "2" in an ordinal comparison, so ordering by these values is not numeric order.
        /// </summary>
        public const string XCdbTrantype_CcPurchaseOverride= "2";
        public const string XCDbTranType_CcForce = "3";
        public const string XCDbTranType_Ccreturn = "4";
        public const string XCDbTranType_Ccreturnoverride = "5";
        public const string XCDbTranType_Ccvoid = "6";
        public const string XCDbTranType_Ccpreauth = "7";
        public const string XCDbTranType_Ccpartialreversal = "8";
        public const string XCDbTranType_Ccadjustment = "9";
        /// <summary>
        /// Settle sits at "10", between the adjustment and force override codes, so numbering
        /// inside the credit block does not follow operation kind.
        /// </summary>
        public const string XCDbTranType_Ccsettle = "10";
        public const string XCDbTranType_CCFORCEOVERRIDE = "11";
        public const string XCDbTranType_CCPREAUTHCOMP = "12";
        public const string XCDbTranType_CCPREAUTHCOMPOVERRIDE = "13";
        /// <summary>
        /// Debit codes start a new block at "100". Codes "105" to "108" carry the CA prefix in
        /// their names and pair with the CANADIANDEBIT detail texts below.
        /// </summary>
        public const string XCDbTranType_DBPURCHASE = "100";
        public const string XCDbTranType_DBRETURN = "101";
        public const string XCDbTranType_DBPURCHASEOVERRIDE = "102";
        public const string XCDbTranType_DBRETURNOVERRIDE = "103";
        public const string XCDbTranType_DBPURCHASEPINLESS = "104";
        public const string XCDbTranType_CADBPURCHASE = "105";
        public const string XCDbTranType_CADBRETURN = "106";
        public const string XCDbTranType_CADBREVERSAL = "107";
        public const string XCDbTranType_CADBKEYCHANGE = "108";
        /// <summary>
        /// Check codes form the "200" block and run up to "214".
        /// </summary>
        public const string XCDbTranType_GPNCHECKVERIFICATION = "200";
        public const string XCDbTranType_STARCHEK = "201";
        public const string XCDbTranType_SAFECHEKVERIFY = "202";
        public const string XCDbTranType_SAFECHECKTRANSFER = "203";
        public const string XCDbTranType_ECHECKVERIFY = "204"; //Non Paper
        public const string XCDbTranType_ECHECKOVERRIDE = "205"; // Non Paper
        public const string XCDbTranType_ECHECKVOID = "206"; // Non Paper
        public const string XCDbTranType_ECHECKDEPOSIT = "207"; // Non Paper
        public const string XCDbTranType_ACHDEBIT = "208";
        public const string XCDbTranType_ACHVERIFYDEBIT = "209";
        public const string XCDbTranType_ACHCREDIT = "210";
        public const string XCDbTranType_ACHVERIFYCREDIT = "211";
        public const string XCDbTranType_CHECKSALE = "212";
        public const string XCDbTranType_CHECKCREDIT = "213"; // Non Paper
        public const string XCDbTranType_CHECKVERIFY = "214";
        /// <summary>
        /// The "300" block mixes totals, balance, host and passthrough operations with the alias,
        /// key and signature operations from "307" to "333". The numbering jumps from "316" to
        /// "330".
        /// </summary>
        public const string XCDbTranType_GPNTOTALSREVIEW = "300";
        public const string XCDbTranType_GPNFORCEBALANCE = "301";
        public const string XCDbTranType_GPNBALANCE = "302";
        public const string XCDbTranType_GPNCLEARHOST = "303";
        public const string XCDbTranType_EFSTIMEOUTREVERSAL = "304";
        public const string XCDbTranType_EFSGETPROCESSORTOTALS = "305";
        public const string XCDbTranType_EFSREQUESTPASSTHROUGH = "306";
        public const string XCDbTranType_ALIASCREATE = "307"; // Non Paper
        public const string XCDbTranType_ALIASUPDATE = "308"; // Non Paper
        public const string XCDbTranType_ALIASQUERY = "309"; // Non Paper
        public const string XCDbTranType_ALIASDELETE = "310"; // Non Paper
        public const string XCDbTranType_CHECKALIASCREATE = "311"; // Non Paper
        public const string XCDbTranType_CHECKALIASUPDATE = "312"; // Non Paper
        public const string XCDbTranType_CHECKALIASQUERY = "313"; // Non Paper
        public const string XCDbTranType_CHECKALIASDELETE = "314"; // Non Paper
        public const string XCDbTranType_CHECKSTATUSQUERY = "315"; // Non Paper
        public const string XCDbTranType_CHECKRETURNSREPORT = "316"; // Non Paper
        public const string XCDbTranType_RETRIEVEPUBLICKEY = "330"; // Non Paper
        public const string XCDbTranType_GPNGATEWAYENROLLMENT = "331"; // Non Paper
        public const string XCDbTranType_SIGNATUREIMAGESAVE = "332"; // Non Paper
        public const string XCDbTranType_SIGNATUREIMAGELOAD = "333"; // Non Paper
        /// <summary>
        /// Gift codes run from "400" to "416" and pair by name with the TRANGFDTL texts below.
        /// </summary>
        public const string XCDbTranType_GIFTISSUE = "400";
        public const string XCDbTranType_GIFTACTIVATE = "401";
        public const string XCDbTranType_GIFTREDEEM = "402";
        public const string XCDbTranType_GIFTVOID = "403";
        public const string XCDbTranType_GIFTADJUSTMENT = "404";
        public const string XCDbTranType_GIFTRETURN = "405";
        public const string XCDbTranType_GIFTBALANCEINQUIRY = "406";
        public const string XCDbTranType_GIFTMULTIISSUE = "407";
        public const string XCDbTranType_GIFTMULTIISSUEVALUE = "408";
        public const string XCDbTranType_GIFTCOMBINE = "409";
        public const string XCDbTranType_GIFTREPLACE = "410";
        public const string XCDbTranType_GIFTBATCHCLOSEOUT = "411";
        public const string XCDbTranType_GIFTTIPREDEMPTION = "412";
        public const string XCDbTranType_GIFTCANCEL = "413";
        public const string XCDbTranType_GIFTREACTIVATE = "414"; // Non Paper
        public const string XCDbTranType_GIFTDEACTIVATE = "415"; // Non Paper
        public const string XCDbTranType_GIFTBALANCEINCREASE = "416"; // Non Paper
        /// <summary>
        /// EBT codes "500" to "504" pair by name with the TRANDTL_EBT texts.
        /// </summary>
        public const string XCDbTranType_EBTSALE = "500";
        public const string XCDbTranType_EBTRETURN = "501";
        public const string XCDbTranType_EBTFORCEVOUCHER = "502";
        public const string XCDbTranType_EBTCASHBENEFIT = "503";
        public const string XCDbTranType_EBTINQUIRY = "504";
        /// <summary>
        /// Fleet codes "600" to "602" pair by name with the TRANDTL_FLEET texts.
        /// </summary>
        public const string XCDbTranType_FLEETPURCHASE = "600"; // Non Paper
        public const string XCDbTranType_FLEETPREAUTH = "601"; // Non Paper
        public const string XCDbTranType_FLEETFORCE = "602"; // Non Paper
        
        /// <summary>
        /// "999" lies outside every family block above it.
        /// </summary>
        public const string XCDbTranType_NA = "999";

        // These Strings come from XCTransactionDetail types.
        public const string TRANDTL_PURCHASE = "CC Purchase";
        /// <summary>
        /// Each detail text is matched exactly as written. C# string equality is ordinal and case
        /// sensitive by default, so "CC Purchase Override" and "cc purchase override" are different
        /// values. A prefix test for "CC Purchase" also matches this override text.
        /// </summary>
        public const string TRANDTL_PURCHASEOVERRIDE = "CC Purchase Override";
        public const string TRANDTL_FORCE = "CC Force";
        public const string TRANDTL_FORCEOVERRIDE = "CC Force Override";
        public const string TRANDTL_RETURN = "CC Return";
        public const string TRANDTL_RETURNOVERRIDE = "CC Return Override";
        public const string TRANDTL_VOID = "Void";
        /// <summary>
        /// Holds the same text "Void" as TRANDTL_VOID. A lookup from the text back to a constant
        /// therefore cannot tell a void from a void return.
        /// </summary>
        public const string TRANDTL_VOIDRETURN = "Void";
        /// <summary>
        /// Check verification uses the "CH" prefix, while TRANDTL_CHECKVERIFY below uses "Check
        /// Verify". The two are distinct values and do not compare equal.
        /// </summary>
        public const string TRANDTL_CHECK = "CH Verification";
        public const string TRANDTL_PREAUTH = "CC Pre-Auth";
        public const string TRANDTL_DEBITPURCHASE = "DB Purchase";
        public const string TRANDTL_DEBITRETURN = "DB Return";
        public const string TRANDTL_DEBITPURCHASEOVERRIDE = "DB Purchase Override";
        public const string TRANDTL_DEBITRETURNOVERRIDE = "DB Return Override";
        public const string TRANDTL_ADJUSTMENT = "CC Adjustment";
        public const string TRANDTL_PARTIALREVERSAL = "CC Partial Reversal";
        /// <summary>
        /// Completion texts extend the pre-auth text. A prefix or contains test for "CC Pre-Auth"
        /// matches the completion and completion override texts as well.
        /// </summary>
        public const string TRANDTL_PREAUTHCOMPLETION = "CC Pre-Auth Completion";
        public const string TRANDTL_PREAUTHCOMPLETIONOVERRIDE = "CC Pre-Auth Completion Override";
        public const string TRANDTL_TOTALSREVIEW = "Totals Review";
        public const string TRANDTL_BALANCE = "Balance Tran";
        public const string TRANDTL_FORCEBALANCE = "Force Balance";
        /// <summary>
        /// Canadian debit texts begin with "CA DB" and contain the plain debit wording. For
        /// example, a contains test for "DB Purchase" matches both "DB Purchase" and "CA DB
        /// Purchase".
        /// </summary>
        public const string TRANDTL_CANADIANDEBITPURCHASE = "CA DB Purchase";
        public const string TRANDTL_CANADIANDEBITRETURN = "CA DB Return";
        public const string TRANDTL_CANADIANDEBITREVERSAL = "CA DB Reversal";
        public const string TRANDTL_CANADIANDEBITKEYCHANGE = "CA DB Key Change";

        /// <summary>
        /// The settle text stands apart from the other card texts but keeps the same "CC" prefix.
        /// It pairs by name with code "10".
        /// </summary>
        public const string TRANDTL_SETTLE = "CC Settle";

        /// <summary>
        /// Stored value texts are all upper case with an "SV" prefix, unlike the mixed case texts
        /// above. Case sensitive comparisons must use them exactly as written.
        /// </summary>
        public const string TRANGFDTL_ISSUE = "SV ISSUANCE";
        public const string TRANGFDTL_ACTIVATE = "SV ACTIVATION";
        public const string TRANGFDTL_REDEEM = "SV REDEMPTION";
        /// <summary>
        /// "SV TRANSACTION VOID" differs from the shared "Void" text, so gift voids can be told
        /// apart from card voids by text alone.
        /// </summary>
        public const string TRANGFDTL_VOID = "SV TRANSACTION VOID";
        public const string TRANGFDTL_ADJUST = "SV ADJUSTMENT";
        public const string TRANGFDTL_RETURN = "SV RETURN ISSUANCE";
        public const string TRANGFDTL_BALANCE = "SV BALANCE INQUIRY";
        public const string TRANGFDTL_MULTIISSUE = "SV MULTI ISSUANCE";
        public const string TRANGFDTL_MULTIISSUEVALUE = "SV MULTI ISSUANCE VALUE";
        public const string TRANGFDTL_COMBINE = "SV ACCOUNT COMBINATION";
        public const string TRANGFDTL_REPLACE = "SV ACCOUNT REPLACEMENT";
        public const string TRANGFDTL_BATCHCLOSE = "SV BATCH CLOSEOUT";
        public const string TRANGFDTL_TIPREDEEM = "SV TIP REDEMPTION";
        public const string TRANGFDTL_CANCEL = "SV CANCEL";
        /// <summary>
        /// REACTIVATE pairs by name with gift code "414".
        /// </summary>
        public const string TRANGFDTL_REACTIVATE = "SV REACTIVATE";

        /// <summary>
        /// EBT texts are mixed case like the card texts. The cash benefit text adds "Sale", which
        /// the code name for "503" does not carry.
        /// </summary>
        public const string TRANDTL_EBTSALE = "EBT Sale";
        public const string TRANDTL_EBTRETURN = "EBT Return";
        public const string TRANDTL_EBTFORCEVOUCHER = "EBT Force Voucher";
        public const string TRANDTL_EBTCASHBENEFITSALE = "EBT Cash Benefit Sale";
        public const string TRANDTL_EBTINQUIRY = "EBT Inquiry";
        /// <summary>
        /// Check sale, credit and verify pair by name with codes "212", "213" and "214".
        /// </summary>
        public const string TRANDTL_CHECKSALE = "Check Sale";
        public const string TRANDTL_CHECKCREDIT = "Check Credit";
        public const string TRANDTL_CHECKVERIFY = "Check Verify";

        /// <summary>
        /// Fleet texts pair by name with codes "600" to "602" and are the last entries in the
        /// class.
        /// </summary>
        public const string TRANDTL_FLEETPURCHASE = "Fleet Purchase";
        public const string TRANDTL_FLEETPREAUTH = "Fleet Pre-Auth";
        public const string TRANDTL_FLEETFORCE = "Fleet Force";
    }
}
