/*
 * Translates enum values and option settings into the text placed in requests. Most lookups cast
 * the enum to int and index a string array, so each array's order must match its enum's
 * declaration order, and a value outside the array's range throws IndexOutOfRangeException. Other
 * lookups send the enum member's name, some of them upper-cased, map currency or country to one of
 * two country-code constants, or switch over void reasons. The constants and arrays are protected,
 * so derived classes can read them directly.
 */
using System.Security.AccessControl;

namespace VelraLio.Transactions.Helper
{
    internal class XWebTypeStrings
    {
        #region Country Codes
        /// <summary>
        /// Country-code text for Canada, chosen by both the currency lookup and the country lookup.
        /// </summary>
        protected const string CanadaCode = "124";
        protected const string UsCode = "840";

        #endregion Country Codes

        /// <summary>
        /// Indexed by XWebTranType's integer value, so an entry's position decides which type it
        /// serves. BatchRequestTransaction sits at two positions, so two enum values produce the
        /// same text.
        /// </summary>
        protected static string[] XWebTranTypeString =
        {
            "CreditSaleTransaction",
            "CreditAuthTransaction",
            "CreditCaptureTransaction",
            "CreditVoidTransaction",
            "CreditReturnTransaction",
            "CreditUpdateTransaction",
            "DebitSaleTransaction",
            "DebitReturnTransaction",
            "DebitVoidTransaction",
            "EBTSaleTransaction",
            "EBTReturnTransaction",
            "EBTVoucherClearTransaction",
            "BatchRequestTransaction",
            "AliasCreateTransaction",
            "AliasUpdateTransaction",
            "AliasLookupTransaction",
            "AliasDeleteTransaction",
            "RecurringCreateTransaction",
            "RecurringUpdateTransaction",
            "RecurringLookupTransaction",
            "RecurringCancelTransaction",
            "RecurringPaymentsReportTransaction",
            "PublicKeyRetrievalTransaction",
            "DebitKeyChangeTransaction",
            "BatchRequestTransaction",
            "EMVCAKeyRetrievalTransaction",
            "DebitUpdateTransaction",
            "OfflineHealthAuditTransaction",
            "GatewayHealthCheckTransaction",
            "BINLookupTransaction",
            "Unknown",
            "TransactionStatusUpdate", 
            "CheckSaleTransaction",
            "CheckCreditTransaction", 
            "CheckVerificationTransaction", 
            "CheckAliasCreateTransaction", 
            "CheckAliasDeleteTransaction",
            "CheckAliasLookupTransaction",
            "LookupTransaction"          
        };
        /// <summary>
        /// Indexed by XWebFunctionType and read through GetXWebFunctionString, not through a
        /// GetXWebTypeString overload.
        /// </summary>
        protected static string[] XWebFunctionTypeString =
        {
            "EmailUserID",
            "GetReceipt",
            "GetReceiptIDs",
            "GetSecurityQuestions",
            "OfflineProcessingAgreement",
            "QueryUser",
            "ResetPassword",
            "SetCompanyNickname",
            "SetTerminalNickname",
            "UpdateUserCredentials"
        };
        /// <summary>
        /// The entry at index 6 is empty, so the card type with that value yields empty text, which
        /// GetParamValue then leaves out of a request.
        /// </summary>
        protected static string[] XWebValidateCardTypeString =
        {
            "Visa",
            "MasterCard",
            "Discover",
            "American Express",
            "Diners Club",
            "JCB",
            ""
        };
        /// <summary>
        /// Values 0 to 4 give "1", "2", "3", "7" and "8". Index 5 is empty, so that value omits the
        /// field.
        /// </summary>
        protected static string[] XWebEciString = { "1", "2", "3", "7", "8", "" };
        /// <summary>
        /// CHECKING_ON is at index 0 and CHECKING_OFF at index 1.
        /// </summary>
        protected static string[] XWebDuplicateModeString = { "CHECKING_ON", "CHECKING_OFF" };
        /// <summary>
        /// In each two-entry flag table, index 0 is "TRUE" and index 1 is "FALSE", so the enum
        /// member with value 0 produces TRUE.
        /// </summary>
        protected static string[] XWebCustomerPresentString = { "TRUE", "FALSE" };
        protected static string[] XWebCardPresentString = { "TRUE", "FALSE" };
        protected static string[] XWebCreateAliasString = { "TRUE", "FALSE" };
        protected static string[] XWebUpdateAliasString = { "TRUE", "FALSE" };
        protected static string[] XWebEnablePartialApprovalsString = { "TRUE", "FALSE" };
        protected static string[] XWebIiasTransactionString = { "TRUE", "FALSE" };
        /// <summary>
        /// The order must track XWebIndustry. TransactionValidate.IsCCPresent compares ECOMMERCE
        /// and MOTO by enum value, not by this text.
        /// </summary>
        protected static string[] XWebIndustryString = { "RETAIL", "RESTAURANT", "ECOMMERCE", "MOTO", "PETROLEUM" };

        internal static string GetXWebTypeString(XWebTranType tranType)
        {
            // For example, a value of 0 gives "CreditSaleTransaction" and 6 gives
            // "DebitSaleTransaction".
            return XWebTranTypeString[(int)tranType];
        }

        internal static string GetXWebFunctionString(XWebFunctionType tranType)
        {
            return XWebFunctionTypeString[(int)tranType];
        }

        internal static string GetXWebTypeString(XWebValidateCardType cardType)
        {
            return XWebValidateCardTypeString[(int)cardType];
        }

        internal static string GetXWebTypeString(XWebECI eci)
        {
            return XWebEciString[(int)eci];
        }

        internal static string GetXWebTypeString(XWebBatchTransactionType tranType)
        {
            // Batch types use no table, so the enum member's name is sent exactly as declared.
            return tranType.ToString();
        }
        
        internal static string GetXWebTypeString(XWebDuplicateMode duplicateMode)
        {
            return XWebDuplicateModeString[(int)duplicateMode];
        }

        internal static string GetXWebTypeString(XWebCustomerPresent customerPresent)
        {
            return XWebCustomerPresentString[(int)customerPresent];
        }

        internal static string GetXWebTypeString(XWebCardPresent cardPresent)
        {
            return XWebCardPresentString[(int)cardPresent];
        }

        internal static string GetXWebTypeString(XWebCreateAlias createAlias)
        {
            return XWebCreateAliasString[(int)createAlias];
        }

        internal static string GetXWebTypeString(XWebUpdateAlias updateAlias)
        {
            return XWebUpdateAliasString[(int)updateAlias];
        }

        internal static string GetXWebTypeString(XWebEnablePartialApprovals enablePartialApprovals)
        {
            return XWebEnablePartialApprovalsString[(int)enablePartialApprovals];
        }

        internal static string GetXWebTypeString(XWebIndustry industry)
        {
            return XWebIndustryString[(int)industry];
        }

        internal static string GetXWebTypeString(Currencies currency)
        {
            // Only CAD selects the Canada code; every other currency falls back to the US code.
            return currency == Currencies.CAD ? CanadaCode : UsCode;
        }

        internal static string GetXWebTypeString(Countries country)
        {
            // Only Canada selects the Canada code; every other country falls back to the US code.
            return country == Countries.Canada ? CanadaCode : UsCode;
        }

        internal static string GetXWebTypeString(XWebTrackCapabilities trackCapabilities)
        {
            // Name-based lookups upper-case the member name, so renaming an enum member changes
            // the text that is sent.
            return trackCapabilities.ToString().ToUpper();
        }

        internal static string GetXWebTypeString(XWebReceiptFormat tranType)
        {
            return tranType.ToString().ToUpper();
        }

        internal static string GetXWebTypeString(XWebLanguage language)
        {
            return language.ToString().ToUpper();
        }

        internal static string GetXWebTypeString(XWebDebitAccountType bankAccountType)
        {
            // A member named Checking gives "CHECKING", the same literal that
            // CanadianDebitElements.GetRequest writes directly.
            return bankAccountType.ToString().ToUpper();
        }

        internal static string GetXWebTypeString(XWebVoidReasonCode reasonCode)
        {
            // Several reasons share one code; for example, three customer-canceled reasons all
            // give "4000". Any reason without a case gives an empty string, which GetParamValue
            // drops from a request.
            switch (reasonCode)
            {
                case XWebVoidReasonCode.CreditPurchaseCustomerCanceled:
                    return "4000";

                case XWebVoidReasonCode.CreditPurchaseErrorAtTerminalReversal:
                    return "4002";

                case XWebVoidReasonCode.CreditTimeout:
                    return "4021";

                case XWebVoidReasonCode.DebitPurchaseCustomerCanceled:
                    return "4000";

                case XWebVoidReasonCode.DebitRefundCustomerCanceled:
                    return "4000";

                case XWebVoidReasonCode.DebitTimeout:
                    return "4021";

                case XWebVoidReasonCode.DebitCardConcentrator:
                    return "4013";

                case XWebVoidReasonCode.DebitCardMACError:
                    return "4007";

                case XWebVoidReasonCode.DebitCardErrorAtTerminalReversal:
                    return "4002";

                default:
                    return "";
            }
        }
    }
}
