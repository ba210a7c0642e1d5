/*
 * Checks the request parameters in LibraryManager.Parameters before a transaction runs, and holds
 * the key names those parameters are stored under. Most reads go through GetInputValueIfExists,
 * which turns a missing or empty entry into an empty string. The Verify and Validate methods write
 * an error into LibraryManager.Results when a check fails and return false, so callers stop at the
 * first false. VerifyFieldFormat picks a rule set from the transaction type and runs
 * InternalValidateFormat field by field, while the other methods check field combinations,
 * cashback options and EBT types by API version. SetAPIVersionExclusions,
 * VerifyCashBackAmountAndPrompt and SetDefaultCashBackOptionsAndLimit also change the shared
 * parameter collection, so later reads see the removed or filled values.
 */
using Common.Data;
using Common.Utilities;
using Common.Utilities.Check;
using Common.Utilities.Settings;
using Common.Utilities.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Ioc = Common.Utilities.Ioc;

namespace VelraLio.XpressLink2.Helper
{
    /// <summary>
    /// Static holder for the validation helpers and the parameter key constants. It keeps no state
    /// of its own and works only through LibraryManager.Parameters and LibraryManager.Results.
    /// </summary>
    internal static class XLParam
    {
        /// <summary>
        /// Runs the format rules that fit the transaction type and returns false at the first field
        /// that fails, leaving InternalValidateFormat or the inline check to report which field it
        /// was. PPD and utility types skip every check and return true. XWeb types get only the
        /// XWeb block near the end, and all other types get the general block.
        /// </summary>
        public static bool VerifyFieldFormat()
        {
            // Both flags stay false unless the type is long enough to test, so a type shorter than
            // four characters counts as neither PPD nor XWeb.
            bool isPpd = false, isXWeb = false;
            // GetInputValueIfExists never returns null, so ToUpper is safe even when
            // TRANSACTIONTYPE is absent.
            string transactionType = GetInputValueIfExists(XLParam.TransactionType).ToUpper();
            // The length guard keeps Substring(0, 4) from throwing on short types.
            if (transactionType.Length >= 4)
            {
                // For example, any type starting with "PPD" sets isPpd, "XWEBGETRECEIPT" sets
                // isXWeb, and SUPPORTSFEATURE counts as PPD although it has no such prefix.
                isPpd = transactionType.Substring(0, 3) == "PPD" || transactionType == "SUPPORTSFEATURE";
                isXWeb = transactionType.Substring(0, 4) == "XWEB";
            }

            // Only types that are neither PPD, XWeb nor utility enter this block. Because each
            // check returns at once, a request with several bad fields reports only the first one
            // in this order.
            if (!isPpd && !isXWeb && !XLParam.IsUtilityTransaction())
            {
                // Fields passed with required set to false are never reported as missing. ADDRESS,
                // when given, must be 1 to 50 characters.
                if(!XLParam.InternalValidateFormat(XLParam.Address, false, null, 1, 50))
                {
                    return false;
                }

                // Yes/no flags share one case-insensitive pattern (T, F, TRUE, FALSE, Y, N, YES,
                // NO, 1 or 0), with at most 5 characters.
                if (!XLParam.InternalValidateFormat(XLParam.AllowDuplicates, false, @"(?i:T|F|TRUE|FALSE|Y|N|YES|NO|1|0)$", 1, 5))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.AllowKeyedFalback, false, @"(?i:T|F|TRUE|FALSE|Y|N|YES|NO|1|0)$", 1, 5))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.TipSupport, false, @"(?i:T|F|TRUE|FALSE|Y|N|YES|NO|1|0)$", 1, 5))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ReceiptPrintTipLine, false, @"(?i:T|F|TRUE|FALSE|Y|N|YES|NO|1|0)$", 1, 5))
                {
                    return false;
                }

                // AMOUNT is required unless the type is one of the listed batch, void, reversal,
                // health, alias, check and lookup types, and && short-circuits so the amount is
                // not read for those. The pattern takes digits with an optional decimal part, e.g.
                // "12.50" or ".5" but not "1,000". The 9-character limit counts the point, so
                // "123456.78" is the longest two-decimal amount.
                if (transactionType != "BatchSettle".ToUpper() && transactionType != "BatchInquiry".ToUpper() && transactionType != "DebitKeyChange".ToUpper()
                    && transactionType != "CreditVoid".ToUpper() && transactionType != "DebitSaleVoid".ToUpper() && transactionType != "DebitReturnVoid".ToUpper() && transactionType != "DebitVoid".ToUpper() && transactionType != "DebitReversal".ToUpper()
                    && transactionType != "OfflineHealthAudit".ToUpper() && transactionType != "GatewayHealthCheckTransaction".ToUpper() && transactionType != "CheckAliasCreate".ToUpper() && transactionType != "CheckAliasLookup".ToUpper()
                    && transactionType != "CheckAliasDelete".ToUpper() && transactionType != "CheckVerification".ToUpper() && transactionType != "AliasCreate".ToUpper() && transactionType != "AliasUpdate".ToUpper() && transactionType != "AliasLookup".ToUpper() && transactionType != "AliasDelete".ToUpper() && transactionType != "LookupTransaction".ToUpper()
                    && !XLParam.InternalValidateFormat(XLParam.Amount, true, @"^[0-9\.]\d*(\.[0-9]+)?$", 1, 9))
                {
                    return false;
                }

                // For EbtVoucherClearTransaction APPROVALCODE is required and must be exactly 6
                // characters. The optional check a few lines down then runs again on the same
                // value.
                if (transactionType == "EbtVoucherClearTransaction".ToUpper() && !XLParam.InternalValidateFormat(XLParam.ApprovalCode, true, null, 6, 6))
                {
                    return false;
                }

                // TIP uses the same amount pattern and 9-character limit as AMOUNT but is
                // optional.
                if(!XLParam.InternalValidateFormat(XLParam.Tip, false, @"^[0-9\.]\d*(\.[0-9]+)?$", 1, 9))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ApprovalCode, false, null, 6, 6))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.Clerk, false, null, 1, 20))
                {
                    return false;
                }

                // DEFAULTLANGUAGE accepts ENGLISH or FRENCH in any case.
                if (!XLParam.InternalValidateFormat(XLParam.DefaultLanguage, false, @"(?i:ENGLISH|FRENCH)$", 1, 7))
                {
                    return false;
                }

                // EXPDATE must be exactly four digits. No month or year range is checked here.
                if (!XLParam.InternalValidateFormat(XLParam.ExpDate, false, @"^([0-9]*)$", 4, 4))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.InvoiceNo, false, null, 1, 25))
                {
                    return false;
                }

                // LOGLEVEL is a single digit from 1 to 5.
                if (!XLParam.InternalValidateFormat(XLParam.LogLevel, false, @"^([1-5])$", 1, 1))
                {
                    return false;
                }

                // Receipt text fields below only get length limits and the character whitelist
                // applied inside InternalValidateFormat, with no pattern of their own.
                if (!XLParam.InternalValidateFormat(XLParam.ReceiptAddress, false, null, 1, 400))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ReceiptLineItem, false, null, 1, 8000))
                {
                    return false;
                }
                
                // RECEIPTCOPYLABEL is compared by hand instead of through InternalValidateFormat,
                // so it skips the character whitelist. TrimEnd with an empty array strips trailing
                // white space, so "both " is accepted as BOTH. An absent label passes.
                string receiptCopyLabel = GetInputValueIfExists(XLParam.ReceiptCopyLabel).ToUpper().TrimEnd(new char[0]);
                if (!string.IsNullOrEmpty(receiptCopyLabel) && receiptCopyLabel != "MERCHANT_COPY" && receiptCopyLabel != "CUSTOMER_COPY" && receiptCopyLabel != "BOTH")
                {
                    LibraryManager.Results.ReportDataValidationError("Invalid Field Format: ReceiptCopyLabel");
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ReceiptPhone, false, null, 1, 40))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ReceiptStoreName, false, null, 1, 40))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ReceiptPolicy, false, null, 1, 4000))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ReceiptCardholderName, false, null, 1, 4000))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ReceiptHeader, false, null, 1, 4000))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ReceiptFooter, false, null, 1, 4000))
                {
                    return false;
                }

                // TRANSACTIONID, when given, must be exactly 12 digits.
                if (!XLParam.InternalValidateFormat(XLParam.TransactionId, false, @"^([0-9]*)$", 12, 12))
                {
                    return false;
                }

                // XWEBAUTHKEY, when given, must be exactly 32 characters of any whitelisted kind.
                if (!XLParam.InternalValidateFormat(XLParam.XWebAuthKey, false, null, 32, 32))
                {
                    return false;
                }

                // XWEBID and XWEBTERMINALID are required for every type that reaches this block:
                // 12 digits and 1 to 20 digits respectively.
                if (!XLParam.InternalValidateFormat(XLParam.XWebId, true, @"^([0-9]*)$", 12, 12))
                {
                    return false;
                }

                // XWEBINDUSTRY is not checked at all for GatewayHealthCheckTransaction and
                // BatchInquiry. For other types, when given, it must be one of the five listed
                // industries, in any case.
                if (transactionType != "GatewayHealthCheckTransaction".ToUpper() && transactionType != "BatchInquiry".ToUpper() && !XLParam.InternalValidateFormat(XLParam.XWebIndustry, false, @"(?i:RETAIL|RESTAURANT|ECOMMERCE|MOTO|PETROLEUM)$", 1, 15))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.XWebTerminalId, true, @"^([0-9]*)$", 1, 20))
                {
                    return false;
                }

                // ZIP, when given, takes 5 to 20 letters or digits.
                if (!XLParam.InternalValidateFormat(XLParam.Zip, false, @"^[A-Z|a-z|0-9]+$", 5, 20))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.PoNumber, false, null, 1, 17))
                {
                    return false;
                }

                // SHIPPINGDATE must be exactly six digits when given. No calendar check is made.
                if (!XLParam.InternalValidateFormat(XLParam.ShippingDate, false, @"^([0-9]*)$", 6, 6))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.OfflineSupport, false, null, 1, 5))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.OfflineStatus, false, null, 1, 100))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.OfflineStatusDetail, false, null, 1, 100))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.OfflineDateTime, false, null, 1, 19))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.MerchantEmailAddress, false, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$", 1, 100))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ReversalCode, false, @"^([0-9]*)$", 1, 4))
                {
                    return false;
                }

                // ENTRYCLASS is checked only when the key exists, by parsing it as a
                // CheckEntryClasses member while ignoring case. Enum.TryParse also accepts numeric
                // text, so a number passes as well as a member name.
                CheckEntryClasses entryClass;
                if (LibraryManager.Parameters.ContainsKey(XLParam.EntryClass) && !Enum.TryParse(LibraryManager.Parameters[XLParam.EntryClass], true, out entryClass))
                {
                    LibraryManager.Results.ReportDataValidationError("Invalid Field Format: ENTRYCLASS");
                    return false;
                }

                // ORDERID and REFERENCEORDERID take 1 to 50 letters or digits.
                // VerifyOnlyOneRequiredOrderReferenceFieldIsInput separately limits how many of
                // them may appear together.
                if (!XLParam.InternalValidateFormat(XLParam.OrderID, false, "^[A-Z|a-z|0-9]+$", 1, 50))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ReferenceOrderID, false, "^[A-Z|a-z|0-9]+$", 1, 50))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.ReturnID, false, @"^([0-9]*)$", 1, 99))
                {
                    return false;
                }

                // DEBUGXL2LOGFILE is checked only when the key exists and Mode.isDebugSecure is
                // true. Otherwise any value passes here.
                if (LibraryManager.Parameters.ContainsKey(XLParam.DebugXl2LogFile) && Mode.isDebugSecure && !ValidateDebugXL2LogFileDirectory(LibraryManager.Parameters[XLParam.DebugXl2LogFile]))
                {
                    return false;
                }
                if (!XLParam.InternalValidateFormat(XLParam.CreateAlias, false, @"(?i:T|F|TRUE|FALSE|Y|N|YES|NO|1|0)$", 1, 5))
                {
                    return false;
                }

                // APIVERSION may be empty (minimum 0) or up to 40 letters or digits. ||
                // short-circuits, so IsAPIVersionAllowed runs only on a value that already passed
                // the format check, and at most one error is reported.
                if (!XLParam.InternalValidateFormat(XLParam.APIVersion, false, "^[A-Z|a-z|0-9]+$", 0, 40) || !IsAPIVersionAllowed(XLParam.APIVersion))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.PromptCashBack, false, @"(?i:T|F|TRUE|FALSE|Y|N|YES|NO|1|0)$", 1, 5))
                {
                    return false;
                }

                // CASHBACKLIMIT and the three CASHBACKOPTION values take 1 to 3 digits, so at most
                // 999. How they relate to each other is checked in VerifyCashBackOptionsAndLimit.
                if (!XLParam.InternalValidateFormat(XLParam.CashBackLimit, false, @"^([0-9]*)$", 1, 3))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.CashBackOption1, false, @"^([0-9]*)$", 1, 3))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.CashBackOption2, false, @"^([0-9]*)$", 1, 3))
                {
                    return false;
                }

                if (!XLParam.InternalValidateFormat(XLParam.CashBackOption3, false, @"^([0-9]*)$", 1, 3))
                {
                    return false;
                }

                // The size limit on CASHBACKAMOUNT runs before its format check, so an amount that
                // converts above the limit gets the size message first.
                if (!ValidateCashBackAmount())
                {
                    return false;
                }

                // Six characters leave room for "999.99", the largest two-decimal amount under the
                // size limit.
                if (!XLParam.InternalValidateFormat(XLParam.CashBackAmount, false, @"^[0-9\.]\d*(\.[0-9]+)?$", 1, 6))
                {
                    return false;
                }
            }

            // XWeb types skipped the general block. Only the types named below get any field
            // checked, and every other XWeb type reaches the final return true.
            if (isXWeb)
            {
                // These three types need the same XWEBID and XWEBTERMINALID rules that the general
                // block applies to every type.
                if (transactionType == "XWebGetReceipt".ToUpper() || transactionType == "XWebGetReceiptIds".ToUpper() || transactionType == "XWebOfflineProcessingAgreement".ToUpper())
                {
                    if (!XLParam.InternalValidateFormat(XLParam.XWebId, true, @"^([0-9]*)$", 12, 12))
                    {
                        return false;
                    }

                    if (!XLParam.InternalValidateFormat(XLParam.XWebTerminalId, true, @"^([0-9]*)$", 1, 20))
                    {
                        return false;
                    }
                }

                // XWebOfflineProcessingAgreement also needs a 32-character XWEBAUTHKEY and an
                // AGREEMENTACCEPTED flag in the yes/no form. The flag is not required to be true
                // here.
                if (transactionType == "XWebOfflineProcessingAgreement".ToUpper())
                {
                    if (!XLParam.InternalValidateFormat(XLParam.XWebAuthKey, true, null, 32, 32))
                    {
                        return false;
                    }

                    if (!XLParam.InternalValidateFormat(XLParam.AgreementAccepted, true, @"(?i:T|F|TRUE|FALSE|Y|N|YES|NO|1|0)$", 1, 5))
                    {
                        return false;
                    }
                }

                // These user and nickname types need a USERID of 1 to 254 characters.
                if (transactionType == "XWebGetSecurityQuestions".ToUpper() || transactionType == "XWebQueryUser".ToUpper() || transactionType == "XWebResetPassword".ToUpper() 
                    || transactionType == "XWebSetCompanyNickname".ToUpper() || transactionType == "XWebSetTerminalNickname".ToUpper() || transactionType == "XWebUpdateUserCredentials".ToUpper())
                {
                    if (!XLParam.InternalValidateFormat(XLParam.UserId, true, null, 1, 254))
                    {
                        return false;
                    }
                }

                // XWebEmailUserId needs EMAILADDRESS, with the same address pattern used for
                // MERCHANTEMAILADDRESS.
                if (transactionType == "XWebEmailUserId".ToUpper())
                {
                    if (!XLParam.InternalValidateFormat(XLParam.EmailAddress, true, @"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,3})+)$", 1, 100))
                    {
                        return false;
                    }
                }

                // Each nickname type also needs its own nickname field of 1 to 50 characters.
                if (transactionType == "XWebSetCompanyNickname".ToUpper())
                {
                    if (!XLParam.InternalValidateFormat(XLParam.CompanyNickname, true, null, 1, 50))
                    {
                        return false;
                    }
                }

                if (transactionType == "XWebSetTerminalNickname".ToUpper())
                {
                    if (!XLParam.InternalValidateFormat(XLParam.TerminalNickname, true, null, 1, 50))
                    {
                        return false;
                    }
                }
            }

            // Reached when no check failed, including every PPD and utility type.
            return true;
        }

        /// <summary>
        /// Checks the per-user, per-day log file name built from the given path, not the path
        /// itself. "C:\logs\trace.txt" for user clerk1 becomes "C:\logs\trace_clerk1_&lt;today as
        /// yyyy-MM-dd&gt;.log", and that file must already exist. A relative path fails
        /// IsPathRooted. Exceptions from path handling, such as a null directory part for a bare
        /// root, are caught and reported with their message.
        /// </summary>
        internal static bool ValidateDebugXL2LogFileDirectory(string debugXL2LogPath)
        {
            try
            {
                string fileName = System.IO.Path.GetFileNameWithoutExtension(debugXL2LogPath);
                // DateTime.Now makes the expected file name change at local midnight, so a file
                // from the previous day no longer matches.
                fileName = $"{fileName}_{Environment.UserName}_{DateTime.Now.ToString("yyyy-MM-dd")}.log";

                debugXL2LogPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(debugXL2LogPath), fileName);
                if (!System.IO.Path.IsPathRooted(debugXL2LogPath) || !System.IO.File.Exists(debugXL2LogPath))
                {
                    LibraryManager.Results.ReportDataValidationError($"Invalid field format or insufficient permission: {XLParam.DebugXl2LogFile}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LibraryManager.Results.ReportDataValidationError($"Invalid field format or insufficient permission: {XLParam.DebugXl2LogFile}\n {ex.Message}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only for the five listed types, which skip all format checks in VerifyFieldFormat.
        /// Matching is exact after upper-casing, so surrounding spaces make it false.
        /// </summary>
        public static bool IsUtilityTransaction()
        {
            string transactionType = GetInputValueIfExists(XLParam.TransactionType).ToUpper();
            if (transactionType == "GETRCMCURRENTUSERPORT" || transactionType == "GETCERTIFICATIONID" || transactionType == "SHOWABOUT" || transactionType == "SHOWHELP" || transactionType == "PPDDEBUGGETCAKEYVERSION")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the parameter name, not its value, and allows only "", "1" or "2" exactly. An
        /// absent parameter reads as "" and passes, while "02" or " 2" fail. Only the failure is
        /// reported.
        /// </summary>
        public static bool IsAPIVersionAllowed(string parameterName)
        {
            switch (GetInputValueIfExists(parameterName))
            {
                case "":
                case "2":
                case "1":
                    return true;
            }

            LibraryManager.Results.ReportDataValidationError($"Invalid Value for Field: {parameterName}");
            return false;
        }

        /// <summary>
        /// Determines if input parameter is not null and meets validation rule
        /// using regular expression
        /// </summary>
        /// <param name="field">string containing name of field being validated</param>
        /// <param name="required">bool stating if field is required or not</param>
        /// <param name="expectedFormat">string containing regular expression that field will be validated against</param>
        /// <param name="minLen">int containing minumim length of field</param>
        /// <param name="maxLen">int containing maximum length of field</param>
        /// <returns>boolean stating true if valid and false if not</returns>
        internal static bool InternalValidateFormat(string field, bool required, string expectedFormat, int minLen, int maxLen)
        {
            // Two passes with the same required flag and lengths: first the caller's pattern, then
            // a fixed character whitelist. A value can therefore fit the pattern yet still fail on
            // its characters. The value is never null, so the blank test below also covers missing
            // keys.
            string fieldValue = GetInputValueIfExists(field);
            if (!StringUtilities.ValidateFormat(fieldValue, required, expectedFormat, minLen, maxLen))
            {
                // A blank required field gets the missing message plus RESULT 100. Any other
                // failure, including a required field with bad text, gets the format message with
                // no RESULT entry.
                if (required && string.IsNullOrWhiteSpace(fieldValue))
                {
                    LibraryManager.Results.ReportDataValidationError("Missing Required Field: " + field);
                    LibraryManager.Results.AddResult("RESULT", "100");
                }
                else
                {
                    LibraryManager.Results.ReportDataValidationError("Invalid Field Format: " + field);
                }
                return false;
            }
            // The whitelist allows letters, digits, space, tab, CR, LF and the punctuation ' ` - .
            // , = @ / & | ~ # ^ ? % * ( ) $ + \ ; : ! _. Characters such as <, >, a double quote
            // or braces fail with their own message.
            if (!StringUtilities.ValidateFormat(fieldValue, required, "^[A-Za-z0-9'_ :;!\\t\\r\\n\\`\\'\\-\\.'`,=@/&\\|~#\\^\\?%\\*\\(\\)$+\\\\]+$", minLen, maxLen))
            {
                LibraryManager.Results.ReportDataValidationError("Invalid Characters in Field: " + field);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Like InternalValidateFormat, but checks that the value parses as a member of enum T,
        /// ignoring case, and Enum.TryParse also accepts numeric text. An empty optional value
        /// passes, and an empty required value is reported as missing with RESULT 100.
        /// </summary>
        internal static bool InternalValidateType<T>(string field, bool required) where T : struct
        {
            // check if the particular field is valid type of the specific generic enum or not
            string fieldValue = GetInputValueIfExists(field);
            if (string.IsNullOrEmpty(fieldValue) && !required)
            {
                return true;
            }
            if (string.IsNullOrEmpty(fieldValue) & required)
            {
                LibraryManager.Results.ReportDataValidationError("Missing Required Field: " + field);
                LibraryManager.Results.AddResult("RESULT", "100");
                return false;
            }
            T tempVariable;
            if (!Enum.TryParse<T>(fieldValue, true, out tempVariable))
            {
                LibraryManager.Results.ReportDataValidationError("Invalid Field: " + field);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the stored value, or "" when the key is missing or its value is null or empty,
        /// and never null. Callers can therefore call ToUpper on the result directly. White space
        /// is returned as is and is not treated as empty.
        /// </summary>
        private static string GetInputValueIfExists(string sourceKey)
        {
            if (LibraryManager.Parameters.ContainsKey(sourceKey))
            {
                string value = LibraryManager.Parameters[sourceKey];
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Checks only that each key exists, not that it has a value, so a key with an empty value
        /// counts as present. Duplicate names are collected once. Only the first missing name, in
        /// list order, goes into RESULTMSG. An empty list returns true.
        /// </summary>
        public static bool VerifyRequiredFields(string methodName, params string[] requiredFields)
        {
            List<string> missingFields = new List<string>();

            for (int i = 0; i < requiredFields.Length; i++)
            {
                string requiredField = requiredFields[i];

                if (!LibraryManager.Parameters.ContainsKey(requiredField) && !missingFields.Contains(requiredField))
                {
                    missingFields.Add(requiredField);
                }
            }

            if (missingFields.Count == 0)
            {
                return true;
            }

                // Writes RESULT and RESULTMSG directly instead of going through
                // ReportDataValidationError, which the other checks use.
                LibraryManager.Results.AddResult("RESULT", "100");
                LibraryManager.Results.AddResult("RESULTMSG", "The following field was missing: " + missingFields[0]);
                return false;
        }

        /// <summary>
        /// Allows at most one of ORDERID, REFERENCEORDERID and TRANSACTIONID, and blank or
        /// whitespace-only values count as absent. The all-three case is tested first so its
        /// message names every field, and any pair gets the message for that pair. None or one
        /// present returns true.
        /// </summary>
        internal static bool VerifyOnlyOneRequiredOrderReferenceFieldIsInput()
        {
            string orderId = "", refOrderId = "", transacId = "";
            string definedParameters = "";

            orderId = GetInputValueIfExists(XLParam.OrderID);
            refOrderId = GetInputValueIfExists(XLParam.ReferenceOrderID);
            transacId = GetInputValueIfExists(XLParam.TransactionId);

            if (!string.IsNullOrWhiteSpace(orderId) && !string.IsNullOrWhiteSpace(refOrderId) && !string.IsNullOrWhiteSpace(transacId))
            {
                definedParameters = "ORDERID, TRANSACTIONID and REFERENCEORDERID cannot be sent in the same request.";
            }
            else if (!string.IsNullOrWhiteSpace(orderId) && !string.IsNullOrWhiteSpace(refOrderId))
            {
                definedParameters = "ORDERID and REFERENCEORDERID cannot be sent in the same request.";
            }
            else if (!string.IsNullOrWhiteSpace(orderId) && !string.IsNullOrWhiteSpace(transacId))
            {
                definedParameters = "ORDERID and TRANSACTIONID cannot be sent in the same request.";
            }
            else if (!string.IsNullOrWhiteSpace(transacId) && !string.IsNullOrWhiteSpace(refOrderId))
            {
                definedParameters = "TRANSACTIONID and REFERENCEORDERID cannot be sent in the same request.";
            }

            if (!string.IsNullOrWhiteSpace(definedParameters))
            {
                LibraryManager.Results.ReportInvalidRequestFormatError(definedParameters);
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// For API versions below Version_2, removes the cashback prompt, option and limit keys
        /// from the shared collection, so later reads through GetInputValueIfExists see them as
        /// empty. CASHBACKAMOUNT stays in place. The comparison relies on the numeric order of the
        /// APIVersions members.
        /// </summary>
        internal static void SetAPIVersionExclusions()
        {
            if (GetApiVersion() < VelraLio.Transactions.Helper.APIVersions.Version_2)
            {
                LibraryManager.Parameters.Remove(XLParam.PromptCashBack);
                LibraryManager.Parameters.Remove(XLParam.CashBackOption1);
                LibraryManager.Parameters.Remove(XLParam.CashBackOption2);
                LibraryManager.Parameters.Remove(XLParam.CashBackOption3);
                LibraryManager.Parameters.Remove(XLParam.CashBackLimit);
            }
        }

        /// <summary>
        /// Parses APIVERSION as an APIVersions member name. No ignoreCase flag is passed, so
        /// matching is case-sensitive, and numeric text is accepted by Enum.TryParse too. Any
        /// failure, including an absent value, gives Version_1.
        /// </summary>
        internal static VelraLio.Transactions.Helper.APIVersions GetApiVersion()
        {
            string APIVersion = GetInputValueIfExists(XLParam.APIVersion);
            VelraLio.Transactions.Helper.APIVersions retVal;

            if (Enum.TryParse<VelraLio.Transactions.Helper.APIVersions>(APIVersion, out retVal))
            {
                return retVal;
            }
            return VelraLio.Transactions.Helper.APIVersions.Version_1;
        }

        /// <summary>
        /// Fails when StringAmountToPennies gives more than 99999 for CASHBACKAMOUNT, so 99999 is
        /// the largest value that passes. An absent amount reaches the conversion as "".
        /// </summary>
        internal static bool ValidateCashBackAmount()
        {
            if (StringUtilities.StringAmountToPennies(GetInputValueIfExists(XLParam.CashBackAmount)) > 99999)
            {
                LibraryManager.Results.ReportDataValidationError("CASHBACKAMOUNT must be less than $ 999.99");
                return false;
            }
            return true;
        }

        /// <summary>
        /// First removes a CASHBACKAMOUNT key whose value is null or empty, then rejects a request
        /// that both prompts for cashback and gives a non-empty amount. cashBackValue is read
        /// before the removal, so the removal cannot change the second test.
        /// </summary>
        internal static bool VerifyCashBackAmountAndPrompt()
        {
            bool promptCashBack = Utility.StringToBool(GetInputValueIfExists(XLParam.PromptCashBack));
            string cashBackValue = GetInputValueIfExists(XLParam.CashBackAmount);

            // If invalid CashBackAmount parameter value, 
            // clear it from parameter list to not impact processing
            if (LibraryManager.Parameters.ContainsKey(XLParam.CashBackAmount) && string.IsNullOrEmpty(cashBackValue))
            {
                // Uses LibraryManager.RemoveParameter, while SetAPIVersionExclusions calls Remove
                // on the collection directly.
                LibraryManager.RemoveParameter(XLParam.CashBackAmount);
            }

            // If both a promptCashBack and a valid cashBackValue were supplied, 
            // return false to relay the error to cashier's response
            if (promptCashBack && !string.IsNullOrEmpty(cashBackValue))
            {
                LibraryManager.Results.ReportDataValidationError("CashBackAmount cannot be used with PromptCashBack.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works only when PROMPTCASHBACK converts to true and at least one option or the limit is
        /// missing, unparsable or not positive, since int.TryParse leaves 0 on failure. It fills
        /// just those values with defaults and writes the others back as parsed integers, e.g.
        /// "015" becomes "15". When all four are positive nothing is written and the pin pad is not
        /// queried.
        /// </summary>
        internal static void SetDefaultCashBackOptionsAndLimit()
        {
            if (Utility.StringToBool(GetInputValueIfExists(XLParam.PromptCashBack)))
            {
                int.TryParse(GetInputValueIfExists(XLParam.CashBackOption1), out int option1);
                int.TryParse(GetInputValueIfExists(XLParam.CashBackOption2), out int option2);
                int.TryParse(GetInputValueIfExists(XLParam.CashBackOption3), out int option3);
                int.TryParse(GetInputValueIfExists(XLParam.CashBackLimit), out int limit);

                if(option1 <= 0 || option2 <= 0 || option3 <= 0 || limit <= 0)
                {
                    bool isCashBackWithAmountSupported; // Devices with CashBack with Amount new EMV Kernel support
                    // The IoC container must be able to resolve an IPinPadDevice2 whenever a
                    // default is needed, because the choice of default set depends on its
                    // EMV_KERNEL_4 answer.
                    Ioc.Container.Get<VelraLio.Hardware.PinPad.IPinPadDevice2>().SupportsFeature(VelraLio.Hardware.PinPad.Devices.Features.EMV_KERNEL_4, out isCashBackWithAmountSupported);
                    if (isCashBackWithAmountSupported)
                    {
                        // Example for a kernel-4 device with only CASHBACKOPTION1 = 50 given: the
                        // options become 50, 40 and 80, and the limit becomes 100.
                        LibraryManager.AddOrSetParameter(XLParam.CashBackOption1, option1 <= 0 ? "20" : option1.ToString());
                        LibraryManager.AddOrSetParameter(XLParam.CashBackOption2, option2 <= 0 ? "40" : option2.ToString());
                        LibraryManager.AddOrSetParameter(XLParam.CashBackOption3, option3 <= 0 ? "80" : option3.ToString());
                        LibraryManager.AddOrSetParameter(XLParam.CashBackLimit, limit <= 0 ? "100" : limit.ToString());
                    }
                    else // Legacy support
                    {
                        // Example for a legacy device with only CASHBACKOPTION1 = 20 given: the
                        // options become 20, 20 and 40 with limit 40, which
                        // VerifyCashBackOptionsAndLimit then rejects as duplicates.
                        LibraryManager.AddOrSetParameter(XLParam.CashBackOption1, option1 <= 0 ? "10" : option1.ToString());
                        LibraryManager.AddOrSetParameter(XLParam.CashBackOption2, option2 <= 0 ? "20" : option2.ToString());
                        LibraryManager.AddOrSetParameter(XLParam.CashBackOption3, option3 <= 0 ? "40" : option3.ToString());
                        LibraryManager.AddOrSetParameter(XLParam.CashBackLimit, limit <= 0 ? "40" : limit.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Applies only when PROMPTCASHBACK converts to true. No option may exceed the limit,
        /// though an option equal to it passes, and the three options must differ. Absent or
        /// unparsable values read as 0, so if SetDefaultCashBackOptionsAndLimit has not filled
        /// them, three absent options are all 0 and fail the uniqueness test.
        /// </summary>
        internal static bool VerifyCashBackOptionsAndLimit()
        {
            if (Utility.StringToBool(GetInputValueIfExists(XLParam.PromptCashBack)))
            {
                int.TryParse(GetInputValueIfExists(XLParam.CashBackOption1), out int option1);
                int.TryParse(GetInputValueIfExists(XLParam.CashBackOption2), out int option2);
                int.TryParse(GetInputValueIfExists(XLParam.CashBackOption3), out int option3);
                int.TryParse(GetInputValueIfExists(XLParam.CashBackLimit), out int limit);

                if (limit < option1 || limit < option2 || limit < option3)
                {
                    LibraryManager.Results.ReportDataValidationError("CashBackOption must be less than CashBackLimit.");
                    return false;
                }

                if (option1 == option2 || option1 == option3 || option2 == option3)
                {
                    LibraryManager.Results.ReportDataValidationError("CashBack options must be unique.");
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Checks EBT rules only from Version_2 on, and earlier versions return true unchecked. For
        /// EBT sale, return and voucher clear, EBTTYPE is required and must parse as an XWebEbtType
        /// member. FOODSTAMP forbids a positive cashback amount and a true PROMPTCASHBACK, and
        /// return and voucher clear accept only FOODSTAMP.
        /// </summary>
        internal static bool VerifyEbtTypes()
        {
            if (GetApiVersion() >= VelraLio.Transactions.Helper.APIVersions.Version_2)
            {
                string transactionType = GetInputValueIfExists(XLParam.TransactionType).ToUpper();
                string ebtType = GetInputValueIfExists(XLParam.EbtType).ToUpper();

                if (transactionType == "EbtSaleTransaction".ToUpper() || transactionType == "EbtReturnTransaction".ToUpper() || transactionType == "EbtVoucherClearTransaction".ToUpper())
                {
                    if (!InternalValidateType<VelraLio.Transactions.Helper.XWebEbtType>(XLParam.EbtType, true))
                    {
                        return false;
                    }
                    var cashBackAmount = StringUtilities.StringAmountToPennies(GetInputValueIfExists(XLParam.CashBackAmount));
                    // Both sides are upper-cased, so "foodstamp" in the request matches the
                    // FoodStamp member.
                    if (ebtType == VelraLio.Transactions.Helper.XWebEbtType.FoodStamp.ToString().ToUpper())
                    {
                        if (cashBackAmount > 0 || Utility.StringToBool(GetInputValueIfExists(XLParam.PromptCashBack)))
                        {
                            LibraryManager.Results.ReportDataValidationError("Cashback is not allowed with EBTTYPE: FOODSTAMP");
                            return false;
                        }
                    }
                }

                // An empty EBTTYPE never reaches this test for these two types, because the
                // required check above has already returned false.
                if (transactionType == "EbtReturnTransaction".ToUpper() || transactionType == "EbtVoucherClearTransaction".ToUpper())
                {
                    if (ebtType != VelraLio.Transactions.Helper.XWebEbtType.FoodStamp.ToString().ToUpper())
                    {
                        LibraryManager.Results.ReportDataValidationError("EBTTYPE must be FOODSTAMP with transaction type: " + transactionType);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Key strings used to look up LibraryManager.Parameters. They are all upper case except
        /// XWebRsaEncryptedData. These Ppd-named constants hold keys without that prefix, such as
        /// TEXT or TITLE.
        /// </summary>
        public const string PpdCaDebitOperation = "CADEBITOPERATION";

        public const string PpdCaDebitOperationValue1 = "CADEBITOPERATIONVALUE1";

        public const string PpdCaDebitOperationValue2 = "CADEBITOPERATIONVALUE2";

        public const string PpdDisplayCapturedSignature = "DISPLAYCAPTUREDSIGNATURE";

        public const string PpdEditSetupFilter = "EDITSETUPFILTER";

        public const string PpdPromptFleetCode = "PROMPTFLEETCODE";

        public const string PpdResultCode = "RESULTCODE";

        public const string PpdSupported = "SUPPORTED";

        public const string PpdText = "TEXT";

        public const string PpdXmlInput = "PPDXMLINPUT";

        public const string PpdTitle = "TITLE";

        public const string PpdLanguage = "LANGUAGE";

        public const string PpdManualEntryOption = "MANUALENTRYOPTION";

        public const string PpdSignatureFileFormat = "SIGNATUREFILEFORMAT";

        public const string PpdReturnSignatureFormat = "RETURNSIGNATUREFORMAT";

        public const string PpdSignatureFileName = "SIGNATUREFILENAME";

        public const string Account = "ACCOUNT";

        public const string ApplicationName = "APPLICATIONNAME";

        public const string ApplicationPassword = "APPLICATIONPASSWORD";

        public const string ApplicationVersion = "APPLICATIONVERSION";

        public const string CompanyNickname = "COMPANYNICKNAME";

        public const string EmailAddress = "EMAILADDRESS";

        public const string NewPassword = "NEWPASSWORD";

        public const string NewSecurityAnswer = "NEWSECURITYANSWER";

        public const string NewSecurityQuestionId = "NEWSECURITYQUESTIONID";

        public const string Password = "PASSWORD";

        public const string ReceiptCopyLabel = "RECEIPTCOPYLABEL";

        public const string ReceiptDuplicate = "RECEIPTDUPLICATE";

        public const string ReceiptFormat = "RECEIPTFORMAT";

        public const string ReceiptId = "RECEIPTID";

        public const string ReceiptSignatureLine = "RECEIPTSIGNATURELINE";

        public const string ReturnAuthKeys = "RETURNAUTHKEYS";

        public const string SecurityAnswer = "SECURITYANSWER";

        public const string SpecVersion = "SPECVERSION";

        public const string TerminalId = "TERMINALID";

        public const string TerminalNickname = "TERMINALNICKNAME";

        public const string UserId = "USERID";
        /// <summary>
        /// EBTTYPE is validated against XWebEbtType in VerifyEbtTypes.
        /// </summary>
        public const string EbtType = "EBTTYPE";
        public const string VoucherSerialNumber = "VOUCHERSERIALNUMBER";
        public const string AccountNumber = "ACCOUNTNUMBER";
        public const string RoutingNumber = "ROUTINGNUMBER";
        public const string CheckNumber = "CHECKNUMBER";
        public const string Micr = "MICR";
        public const string CheckVerify = "CHECKVERIFY";
        /// <summary>
        /// When present, ENTRYCLASS must parse as a CheckEntryClasses member, as checked in
        /// VerifyFieldFormat.
        /// </summary>
        public const string EntryClass = "ENTRYCLASS";
        public const string NameOnAccount = "NAMEONACCOUNT";
        public const string CreateCheckAlias = "CREATECHECKALIAS";
        public const string DLNumber = "DLNUMBER";
        /// <summary>
        /// Both image keys carry a CHECK prefix that the constant names lack.
        /// </summary>
        public const string FrontImage = "CHECKFRONTIMAGE";
        public const string RearImage = "CHECKREARIMAGE";
        public const string RcmSupportCancel = "SUPPORTRCMCANCEL";
        public const string RcmPort = "RCMPORT";
        public const string RcmSessionId = "RCMSESSIONID";

        public const string Address = "ADDRESS";

        public const string Alias = "ALIAS";

        public const string AllowDuplicates = "ALLOWDUPLICATES";

        public const string AllowKeyedFalback = "ALLOWKEYEDFALLBACK";

        public const string Amount = "AMOUNT";
        public const string OrderID = "ORDERID";

        public const string ApprovalCode = "APPROVALCODE";

        public const string CashBackAmount = "CASHBACKAMOUNT";

        public const string ConfirmAmount = "CONFIRMAMOUNT";

        public const string Clerk = "CLERK";

        public const string DefaultLanguage = "DEFAULTLANGUAGE";

        public const string ExpDate = "EXPDATE";

        public const string InvoiceNo = "INVOICENO";

        public const string LogLevel = "LOGLEVEL";
        /// <summary>
        /// Validated only in secure debug mode, and then against the derived dated file built by
        /// ValidateDebugXL2LogFileDirectory.
        /// </summary>
        public const string DebugXl2LogFile = "DEBUGXL2LOGFILE";

        public const string MaxAmount = "MAXAMOUNT";

        public const string MidType = "MIDTYPE";

        public const string Otk = "OTK";

        public const string ReceiptAddress = "RECEIPTADDRESS";

        public const string ReceiptLineItem = "RECEIPTLINEITEMS";

        public const string ReceiptPhone = "RECEIPTPHONE";

        public const string ReceiptPolicy = "RECEIPTPOLICY";

        public const string ReceiptCardholderName = "RECEIPTCARDHOLDERNAME";

        public const string ReceiptFooter = "RECEIPTFOOTER";

        public const string ReceiptHeader = "RECEIPTHEADER";

        public const string ReceiptFooter1 = "RECEIPTFOOTER1";

        public const string ReceiptHeader1 = "RECEIPTHEADER1";

        public const string ReceiptFooter2 = "RECEIPTFOOTER2";

        public const string ReceiptHeader2 = "RECEIPTHEADER2";

        public const string ReceiptStoreName = "RECEIPTSTORENAME";

        public const string ReceiptPrintTipLine = "RECEIPTPRINTTIPLINE";

        public const string ReferenceOrderID = "REFERENCEORDERID";

        public const string ReturnID = "RETURNID";

        public const string Tip = "TIP";

        public const string TipSupport = "TIPSUPPORT";

        public const string TrackingId = "TRACKINGID";

        /// <summary>
        /// TRANSACTIONID takes part in both the 12-digit format rule and the one-of-three order
        /// reference rule.
        /// </summary>
        public const string TransactionId = "TRANSACTIONID";

        public const string TransactionType = "TRANSACTIONTYPE";

        public const string XWebAuthKey = "XWEBAUTHKEY";

        public const string XWebId = "XWEBID";

        public const string XWebIndustry = "XWEBINDUSTRY";

        public const string XWebTerminalId = "XWEBTERMINALID";

        public const string Zip = "ZIP";
        public const string DestinationZip = "DESTINATIONZIP";

        public const string DeviceEncryptedData = "DEVICEENCRYPTEDDATA";

        public const string IIASAuthorizedAmount = "IIASAUTHORIZEDAMOUNT";

        public const string IIASRxAmount = "IIASRXAMOUNT";

        public const string IIASTransaction = "IIASTRANSACTION";

        public const string PartialApprovalSupport = "PARTIALAPPROVALSUPPORT";

        public const string PoNumber = "PONUMBER";

        public const string PurchaseCard = "PURCHASECARD";

        public const string Recurring = "RECURRING";

        public const string ShippingDate = "SHIPPINGDATE";

        public const string TaxAmount = "TAXAMOUNT";

        public const string XWebRsaEncryptedData = "XWebRsaEncryptedData";

        public const string OfflineSupport = "OFFLINESUPPORT";

        public const string OfflineStatus = "OFFLINESTATUS";

        public const string OfflineStatusDetail = "OFFLINESTATUSDETAIL";

        public const string OfflineDateTime = "OFFLINEDATETIME";

        public const string MerchantEmailAddress = "MERCHANTEMAILADDRESS";

        public const string AgreementAccepted = "AGREEMENTACCEPTED";

        public const string EmployeeName = "EMPLOYEENAME";

        public const string EmployeeTitle = "EMPLOYEETITLE";

        public const string PromptSignature = "PROMPTSIGNATURE";

        public const string PromptBatteryStatus = "PROMPTBATTERYSTATUS";

        public const string DebugCorruptMacResponse = "DEBUGCORRUPTMACRESPONSE";

        public const string DebugCorruptMacRequest = "DEBUGCORRUPTMACREQUEST";

        public const string DebugCorruptIssuerScript1 = "DEBUGCORRUPTISSUERSCRIPT1";

        public const string DebugCorruptIssuerScript2 = "DEBUGCORRUPTISSUERSCRIPT2";

        /// <summary>
        /// These keys spell FIRST and SECOND as 1ST and 2ND, unlike the constant names, so search
        /// by key text when matching requests.
        /// </summary>
        public const string DebugFailBeforeGatewayCommAfterFirstGenAc = "DEBUGFAILBEFOREGATEWAYCOMMAFTER1STGENAC";

        public const string DebugFailAfterGatewayCommAfterFirstGenAc = "DEBUGFAILAFTERGATEWAYCOMMAFTER1STGENAC";

        public const string DebugFailBeforeGatewayCommAfterSecondGenAc = "DEBUGFAILBEFOREGATEWAYCOMMAFTER2NDGENAC";

        public const string DebugFailAfterGatewayCommAfterSecondGenAc = "DEBUGFAILAFTERGATEWAYCOMMAFTER2NDGENAC";

        public const string DebugIncorrectPosSeqNo = "DEBUGINCORRECTPOSSEQUENCENO";

        public const string DebugCorruptIssuerAuthData = "DEBUGCORRUPTISSUERAUTHDATA";

        public const string DebugTriggerHostRequestFailures = "DEBUGTRIGGERHOSTREQUESTFAILURES";

        public const string DebugTriggerHostResponseFailures = "DEBUGTRIGGERHOSTRESPONSEFAILURES";

        public const string DebugTriggerDatabaseFailureBeforeUpdate = "DEBUGTRIGGERDATABASEFAILUREBEFOREUPDATE";

        public const string DebugSavedFilePrefix = "DEBUGSAVEDFILEPREFIX";

        public const string DebugWriteSavedResponse = "DEBUGWRITESAVEDRESPONSE";

        public const string DebugUseSavedResponse = "DEBUGUSESAVEDRESPONSE";

        public const string DebugWriteSavedCardData = "DEBUGWRITESAVEDCARDDATA";

        public const string DebugUseSavedCardData = "DEBUGUSESAVEDCARDDATA";

        public const string DebugReturnProcessorTransaction = "DEBUGRETURNPROCESSORTRANSACTION";

        public const string RetryTransaction = "RETRYTRANSACTION";

        public const string ClientTitle = "CLIENTTITLE";

        public const string CustomURL = "CUSTOMURL";

        public const string Client_CustomURL = "CLIENT_CUSTOMURL";

        public const string SendCompletedSignal = "SENDCOMPLETEDSIGNAL";

        public const string UrlToSendCompletion = "URLTOSENDCOMPLETION";

        public const string RawResponse = "RAWRESPONSE";

        public const string SuppressUi = "SUPPRESSUI";

        public const string SuppressUiPrompts = "SUPPRESSUIPROMPTS";
        public const string ReversalCode = "REVERSALCODE";
        public const string SuppressDuplicateCardPrompt = "SUPRESSDUPLICATECARDPROMPT";
        public const string DisplayRefund = "DISPLAYREFUND";

        public const string IntegrationApplication = "INTEGRATIONAPPLICATION";

        public const string DisableDeviceManualEntry = "DISABLEDEVICEMANUALENTRY";

        /// <summary>
        /// APIVERSION drives GetApiVersion, SetAPIVersionExclusions and VerifyEbtTypes. Only "",
        /// "1" and "2" pass VerifyFieldFormat.
        /// </summary>
        public const string APIVersion = "APIVERSION";

        public const string CreateAlias = "CREATEALIAS";

        /// <summary>
        /// The cashback prompt keys from here on are removed for versions before Version_2 and
        /// defaulted by SetDefaultCashBackOptionsAndLimit.
        /// </summary>
        public const string PromptCashBack = "PROMPTCASHBACK";

        public const string CashBackLimit = "CASHBACKLIMIT";

        public const string CashBackOption1 = "CASHBACKOPTION1";

        public const string CashBackOption2 = "CASHBACKOPTION2";

        public const string CashBackOption3 = "CASHBACKOPTION3";
    }
}
