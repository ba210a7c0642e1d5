/*
 * Maps the library's enums to the text placed in xWeb requests. Most overloads index a static
 * string array by the enum's integer value, so each array's order must follow its enum's
 * numbering. A value past the end throws IndexOutOfRangeException. Batch type, track capabilities,
 * receipt format, language and bank account type use the enum member name instead, upper-cased for
 * all but batch type. Currency and country fall back to the US code, and void reasons come from a
 * switch that returns an empty string for anything unlisted.
 */
using System;

namespace GalviTra.Helper
{
    /// <summary>
    /// The class is not static, so derived classes can see the protected constants and arrays.
    /// Every lookup method is internal static and needs no instance.
    /// </summary>
    public class XWebTypeStrings
    {
        /// <summary>
        /// Both the Currencies and Countries overloads return this value only for CAD or Canada.
        /// </summary>
        protected const string CanadaCode = "124";
        /// <summary>
        /// Every Currencies or Countries value other than CAD or Canada gets this code.
        /// </summary>
        protected const string UsCode = "840";


        #region Type Strings

        /// <summary>
        /// Indexed by (int)XWebTranType. There are 30 entries, so valid indices run from 0 to 29.
        /// Inserting or removing an entry shifts the text for every later enum value: remove the
        /// first entry and index 0 would send CreditAuthTransaction.
        /// </summary>
        protected static string[] XWebTranTypeString = new string[] {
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
                                                                        "AliasDelete",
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
		                                                                "BINLookupTransaction"
                                                                    };

        /// <summary>
        /// Indexed by (int)XWebFunctionType. Its ten entries cover indices 0 to 9, and 1 gives
        /// GetReceipt.
        /// </summary>
        protected static string[] XWebFunctionTypeString = new string[] {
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
        /// The last of the seven entries is empty, so index 6 yields an empty string, which
        /// TransactionHelper.GetParamValue turns into no parameter at all.
        /// </summary>
        protected static string[] XWebValidateCardTypeString = new string[] {
                                                                                "Visa",
                                                                                "MasterCard",
                                                                                "Discover",
                                                                                "American Express",
                                                                                "Diners Club",
                                                                                "JCB",
                                                                                string.Empty
                                                                            };

        /// <summary>
        /// The position differs from the text it holds: index 0 gives "1", index 3 gives "7", index
        /// 4 gives "8", and index 5 gives an empty string.
        /// </summary>
        protected static string[] XWebEciString = new string[] {
                                                                    "1",
                                                                    "2",
                                                                    "3",
                                                                    "7", 
                                                                    "8",
                                                                    string.Empty
                                                                };

        /// <summary>
        /// Index 0 gives CHECKING_ON and index 1 gives CHECKING_OFF. Any other value throws.
        /// </summary>
        protected static string[] XWebDuplicateModeString = new string[] {
                                                                            "CHECKING_ON", 
                                                                            "CHECKING_OFF"
                                                                        };

        /// <summary>
        /// In this array and the five that follow, index 0 is TRUE and index 1 is FALSE, so an enum
        /// value of 0 is sent as TRUE. Any value above 1 throws.
        /// </summary>
        protected static string[] XWebCustomerPresentString = new string[] {
                                                                            "TRUE",
                                                                            "FALSE"
                                                                            };

        /// <summary>
        /// Same TRUE/FALSE layout, read by the XWebCardPresent overload.
        /// </summary>
        protected static string[] XWebCardPresentString = new string[] {
                                                                            "TRUE",
                                                                            "FALSE"
                                                                        };

        /// <summary>
        /// Same TRUE/FALSE layout, read by the XWebCreateAlias overload.
        /// </summary>
        protected static string[] XWebCreateAliasString = new string[] {
                                                                            "TRUE",
                                                                            "FALSE"
                                                                        };

        /// <summary>
        /// Same TRUE/FALSE layout, read by the XWebUpdateAlias overload.
        /// </summary>
        protected static string[] XWebUpdateAliasString = new string[] {
                                                                        "TRUE",
                                                                        "FALSE"
                                                                        };

        /// <summary>
        /// Same TRUE/FALSE layout, read by the XWebEnablePartialApprovals overload.
        /// </summary>
        protected static string[] XWebEnablePartialApprovalsString = new string[] {
                                                                                    "TRUE",
                                                                                    "FALSE"
                                                                                };

        /// <summary>
        /// Same TRUE/FALSE layout. No overload in this class reads it.
        /// </summary>
        protected static string[] XWebIiasTransactionString = new string[] {
                                                                            "TRUE",
                                                                            "FALSE"
                                                                            };

        /// <summary>
        /// Five entries, indices 0 to 4, read by the XWebIndustry overload.
        /// TransactionValidate.IsCCPresent compares XWebIndustry values directly and does not use
        /// these strings.
        /// </summary>
        protected static string[] XWebIndustryString = new string[] {
                                                                            "RETAIL",
                                                                            "RESTAURANT",
                                                                            "ECOMMERCE",
                                                                            "MOTO",
                                                                            "PETROLEUM"
                                                                        };
        #endregion
        #region Friend Functions

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="tranType">Type of the tran.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebTranType tranType)
        {
            // There is no bounds check, so an undefined value such as (XWebTranType)30, or any
            // negative value, throws instead of returning a default.
            return XWebTranTypeString[(int)tranType];
        }
        /// <summary>
        /// Returns the function name at the enum's integer position, so 0 gives EmailUserID.
        /// Out-of-range values throw like the other array lookups.
        /// </summary>
        internal static string GetXWebFunctionString(XWebFunctionType tranType)
        {
            return XWebFunctionTypeString[(int)tranType];
        }
        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="cardType">Type of the card.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebValidateCardType cardType)
        {
            // Returns the card name exactly as listed, including the space in American Express.
            // Nothing is trimmed or upper-cased here.
            return XWebValidateCardTypeString[(int) cardType];
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="eci">The eci.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebECI eci)
        {
            // Returns the ECI text rather than the index, so (XWebECI)0 gives "1" and (XWebECI)3
            // gives "7".
            return XWebEciString[(int)eci];
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="tranType">Type of the batch transaction.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebBatchTransactionType tranType)
        {
            // No table is needed: Enum.ToString sends the member name unchanged, so renaming an
            // XWebBatchTransactionType member changes the request text. An undefined numeric value
            // comes out as its digits.
            return tranType.ToString();
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="duplicateMode">The duplicate mode.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebDuplicateMode duplicateMode)
        {
            // Plain array lookup. Values other than 0 and 1 throw.
            return XWebDuplicateModeString[(int)duplicateMode];
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="customerPresent">The customer present.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebCustomerPresent customerPresent)
        {
            // 0 gives TRUE and 1 gives FALSE. Other values throw.
            return XWebCustomerPresentString[(int)customerPresent];
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="cardPresent">The card present.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebCardPresent cardPresent)
        {
            // 0 gives TRUE and 1 gives FALSE. Other values throw.
            return XWebCardPresentString[(int)cardPresent];
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="createAlias">The create alias.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebCreateAlias createAlias)
        {
            // 0 gives TRUE and 1 gives FALSE. Other values throw.
            return XWebCreateAliasString[(int)createAlias];
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="updateAlias">The update alias.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebUpdateAlias updateAlias)
        {
            // 0 gives TRUE and 1 gives FALSE. Other values throw.
            return XWebUpdateAliasString[(int)updateAlias];
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="enablePartialApprovals">The enable partial approvals.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebEnablePartialApprovals enablePartialApprovals)
        {
            // 0 gives TRUE and 1 gives FALSE. Other values throw.
            return XWebEnablePartialApprovalsString[(int)enablePartialApprovals];
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="industry">The industry.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebIndustry industry)
        {
            // 0 gives RETAIL through 4, which gives PETROLEUM. Nothing beyond 4 is mapped.
            return XWebIndustryString[(int)industry];
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="currency">The currency.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(Currencies currency)
        {
            // Only CAD maps to the Canada code. Every other Currencies value is sent as the US
            // code, with no error for currencies that are neither.
            if (currency == Currencies.CAD)
                return CanadaCode;
            return UsCode;
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="country">The country.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(Countries country)
        {
            // Same rule for countries: Canada alone gets CanadaCode, and everything else falls to
            // UsCode.
            if (country == Countries.Canada)
                return CanadaCode;
            return UsCode;
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="trackCapabilities">The track capabilities.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebTrackCapabilities trackCapabilities)
        {
            // Upper-cases the member name, so a member named Abc is sent as ABC. Renaming a member
            // changes the request value, while reordering members does not.
            return trackCapabilities.ToString().ToUpper();
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="tranType">Type of the tran.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebReceiptFormat tranType)
        {
            // Same name-to-uppercase rule for the receipt format. There is no table, so no
            // ordering constraint applies.
            return tranType.ToString().ToUpper();
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebLanguage language)
        {
            // Same name-to-uppercase rule for the language.
            return language.ToString().ToUpper();
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="bankAccountType">Type of the bank account.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebDebitAccountType bankAccountType)
        {
            // CanadianDebitElements.GetRequest writes its account type text through its own
            // branches rather than calling this method, so changes here do not reach that request.
            return bankAccountType.ToString().ToUpper();
        }

        /// <summary>
        /// Gets the type of the XWeb.
        /// </summary>
        /// <param name="reasonCode">The reason code.</param>
        /// <returns>String.</returns>
        internal static string GetXWebTypeString(XWebVoidReasonCode reasonCode)
        {
            // Several reasons share one code. Credit and debit customer cancellations both give
            // 4000, both terminal-error reversals give 4002, and both timeouts give 4021, so the
            // returned text alone does not distinguish credit from debit.
            switch (reasonCode)
            {
                case XWebVoidReasonCode.CreditPurchaseCustomerCanceled:
                    {
                        return "4000";
                    }
                case XWebVoidReasonCode.CreditPurchaseErrorAtTerminalReversal:
                    {
                        return "4002";
                    }
                case XWebVoidReasonCode.CreditTimeout:
                    {
                        return "4021";
                    }
                case XWebVoidReasonCode.DebitPurchaseCustomerCanceled:
                    {
                        return "4000";
                    }
                case XWebVoidReasonCode.DebitRefundCustomerCanceled:
                    {
                        return "4000";
                    }
                case XWebVoidReasonCode.DebitTimeout:
                    {
                        return "4021";
                    }
                case XWebVoidReasonCode.DebitCardConcentrator:
                    {
                        return "4013";
                    }
                case XWebVoidReasonCode.DebitCardMACError:
                    {
                        return "4007";
                    }
                case XWebVoidReasonCode.DebitCardErrorAtTerminalReversal:
                    {
                        return "4002";
                    }
                // Unknown and any member not listed above return an empty string. Passed to
                // TransactionHelper.GetParamValue, that produces no parameter rather than an empty
                // one.
                case XWebVoidReasonCode.Unknown:
                default:
                    return string.Empty;
            }
        }

        #endregion
    }
}
