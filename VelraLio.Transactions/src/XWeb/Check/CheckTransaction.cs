/*
 * Defines the shared base for check transactions and the check credit transaction built on it.
 * CheckBasedTransaction first checks that the ways of identifying an account are not mixed:
 * account and routing numbers, MICR, alias and check images. It then applies rules for each entry
 * class. It builds the request from the limited header, amount, encrypted account data, the
 * inherited receipt fields and a fixed receipt format. CheckCredit allows only the CCD and PPD
 * entry classes before running that validation, and appends entry class, name and order fields
 * after the base request.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Common.Utilities;
using Common.Utilities.Check;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using Common.Utilities.Logging;

namespace VelraLio.Transactions.XWeb.Check
{
    internal class CheckBasedTransaction : TransactionWithReciept
    {
        internal string Modulus;
        internal global::Common.Utilities.Security.Data.SensitiveString AccountNumber;
        internal global::Common.Utilities.Security.Data.SensitiveString RoutingNumber;
        /// <summary>
        /// GetCheckData fills this from the account and routing numbers when both are set;
        /// otherwise whatever the caller put here is sent.
        /// </summary>
        internal string EncryptedData;
        internal string CheckNumber;
        internal string MICR;
        internal string Alias;
        internal string FrontImage;
        internal string RearImage;
        internal CheckEntryClasses EntryClass;

        internal bool Verify;
        internal string NameOnAccount;
        /// <summary>
        /// When true, ValidateRequest demands a non-blank NameOnAccount.
        /// </summary>
        internal bool CreateAlias;

        /// <summary>
        /// Defaults to empty and is checked by TransactionValidate.IsValidAmount as the last step
        /// of validation.
        /// </summary>
        internal string Amount = "";

        public CheckBasedTransaction(IProcessor processor)
            : base(processor)
        {
        }

        /// <summary>
        /// Fields are written in this order: limited header, amount, check data, the receipt fields
        /// from TransactionWithReciept, then a receipt format fixed to TEXT. GetCheckData runs
        /// here, so building the request can overwrite EncryptedData, or throw if encryption fails.
        /// </summary>
        internal override string GetRequest()
        {
            var sb = new StringBuilder();
            sb.Append(GetHeader(XWebHeaderType.Limited));

            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.Amount, Amount));

            sb.Append(GetCheckData());

            sb.Append(base.GetRequest());

            // check transactions don't return receipts right now, so don't send one

            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, "TEXT"));

            return sb.ToString();
        }

        /// <summary>
        /// Checks run in a fixed order and only the first failure's message is returned, so a
        /// request that breaks several rules reports only the earliest. The base header and type
        /// checks come first and the amount check comes last.
        /// </summary>
        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
                return false;

            if (CreateAlias && string.IsNullOrWhiteSpace(NameOnAccount))
            {
                errorMsg = "NameOnAccount is required when CreateAlias is True";
                return false;
            }

            if (global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(AccountNumber) != global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(RoutingNumber))
            {
                errorMsg = "AccountNumber and RoutingNumber must be included together";
                return false;
            }

            // MICR rules out account and routing numbers, a check number and an alias, though it
            // may come with images.
            if (!string.IsNullOrWhiteSpace(MICR))
            {
                if (!global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(AccountNumber) ||
                    !global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(RoutingNumber) ||
                        !string.IsNullOrWhiteSpace(CheckNumber) ||
                        !string.IsNullOrWhiteSpace(Alias))
                {
                    errorMsg = "MICR cannot be used with: AccountNumber, RoutingNumber, CheckNumber, or Alias";
                    return false;
                }
            }

            // An alias stands in for the account itself, so it rules out account and routing
            // numbers, MICR and both images; a check number is still allowed with it.
            if (!string.IsNullOrWhiteSpace(Alias))
            {
                if (!global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(AccountNumber) ||
                    !global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(RoutingNumber) ||
                        !string.IsNullOrWhiteSpace(FrontImage) ||
                        !string.IsNullOrWhiteSpace(RearImage) ||
                        !string.IsNullOrWhiteSpace(MICR))
                {
                    errorMsg = "Alias cannot be used with: AccountNumber, RoutingNumber, MICR, or Check Images";
                    return false;
                }
            }

            // Images are paired: one without the other fails, while both or neither pass.
            if (string.IsNullOrWhiteSpace(FrontImage) != string.IsNullOrWhiteSpace(RearImage))
            {
                errorMsg = "FrontImage and RearImage must be included together";
                return false;
            }


            if (!ValidateEntryClass(out string entryClassEror))
            {
                errorMsg = entryClassEror;
                return false;
            }

            if (!TransactionValidate.IsValidAmount(Amount, false))
            {
                errorMsg = "Invalid Amount";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies rules keyed on EntryClass, in order. Example: WEB with an Alias and a
        /// NameOnAccount passes every block. TEL with an Alias fails at the alias switch before the
        /// name check is reached.
        /// </summary>
        internal bool ValidateEntryClass(out string error)
        {
            if (EntryClass == CheckEntryClasses.ARC)
            {
                if (string.IsNullOrWhiteSpace(FrontImage) || string.IsNullOrWhiteSpace(RearImage))
                {
                    error = "Check image is required for ARC";
                    return false;
                }
            }

            // For BOC and POP, any one of MICR, front image or rear image satisfies this check;
            // image pairing is already enforced earlier in ValidateRequest.
            if (EntryClass == CheckEntryClasses.BOC || EntryClass == CheckEntryClasses.POP)
            {
                if (string.IsNullOrWhiteSpace(MICR) &&
                    string.IsNullOrWhiteSpace(FrontImage) &&
                        string.IsNullOrWhiteSpace(RearImage))
                {
                    error = "MICR or Image is required when using " + EntryClass;
                    return false;
                }
            }

            // Among the listed classes, images are accepted only for ARC and BOC. Values not
            // listed here, such as POP, fall through without error.
            if (!string.IsNullOrWhiteSpace(FrontImage) || !string.IsNullOrWhiteSpace(RearImage))
            {
                switch (EntryClass)
                {
                    case CheckEntryClasses.ARC:
                    case CheckEntryClasses.BOC:
                        break;
                    case CheckEntryClasses.CCD:
                    case CheckEntryClasses.PPD:
                    case CheckEntryClasses.TEL:
                    case CheckEntryClasses.WEB:
                        error = "Check Image is not allowed with " + EntryClass;
                        return false;
                }
            }

            // Only WEB explicitly accepts an alias; CCD, PPD and any unlisted value fall through
            // without error.
            if (!string.IsNullOrWhiteSpace(Alias))
            {
                switch (EntryClass)
                {
                    case CheckEntryClasses.WEB:
                        break;
                    case CheckEntryClasses.ARC:
                    case CheckEntryClasses.BOC:
                    case CheckEntryClasses.POP:
                    case CheckEntryClasses.TEL:
                        error = "Check Alias is not allowed with " + EntryClass;
                        return false;
                }
            }

            // TEL and WEB require a payer name; other classes never reach this error.
            switch (EntryClass)
            {
                case CheckEntryClasses.TEL:
                case CheckEntryClasses.WEB:
                    if (string.IsNullOrWhiteSpace(NameOnAccount))
                    {
                        error = "NameOnAccount must be submitted for " + EntryClass;
                        return false;
                    }
                    break;
            }
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// When both numbers are present, they are wrapped as AccountNumber and RoutingNumber
        /// elements, RSA-encrypted with Modulus and stored as hex in EncryptedData; an encryption
        /// failure throws. Each identification field is then passed to GetParamValue, whichever
        /// ones were set. ValidateRequest is what keeps them from being combined in conflicting
        /// ways.
        /// </summary>
        internal string GetCheckData()
        {
            if (!global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(AccountNumber) &&
                !global::Common.Utilities.Security.Data.SensitiveString.IsNullOrWhitespace(RoutingNumber))
            {
                var data = new StringBuilder();
                data.Append("<AccountNumber>");
                data.Append(AccountNumber);
                data.Append("</AccountNumber>");
                data.Append("<RoutingNumber>");
                data.Append(RoutingNumber);
                data.Append("</RoutingNumber>");

                if (global::Common.Utilities.Security.RsaEncryption.EncryptData(data.ToString(), Modulus, out string hexEncodedData))
                    EncryptedData = hexEncodedData;
                else
                    throw new System.Exception("Error Encrypting Check Data");
            }

            var request = new StringBuilder();
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, EncryptedData));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.CheckNumber, CheckNumber));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.MICR, MICR));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Alias, Alias));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.FrontImage, FrontImage));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.RearImage, RearImage));
            return request.ToString();
        }
    }

    /// <summary>
    /// Check credit: only the CCD and PPD entry classes go on to the shared check validation.
    /// </summary>
    internal class CheckCredit : CheckBasedTransaction
    {
        public CheckCredit(IProcessor processor)
            : base(processor)
        {
            TranType = XWebTranType.CheckCreditTransaction;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // The entry class is checked before base validation, so a bad class is reported even
            // when header fields are also missing. An enum value not listed here gets "Unknown
            // Entry Class".
            switch (EntryClass)
            {
                case CheckEntryClasses.ARC:
                case CheckEntryClasses.BOC:
                case CheckEntryClasses.POP:
                case CheckEntryClasses.TEL:
                case CheckEntryClasses.WEB:
                    errorMsg = "Invalid Entry Class For Check Credit : " + EntryClass;
                    return false;
                case CheckEntryClasses.CCD:
                case CheckEntryClasses.PPD:
                    return base.ValidateRequest(out errorMsg);
                default:
                    errorMsg = "Unknown Entry Class";
                    return false;
            }
        }

        /// <summary>
        /// Appends entry class, name and order fields after the full shared check request.
        /// </summary>
        internal override string GetRequest()
        {
            var sb = new StringBuilder();
            sb.Append(base.GetRequest());
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.EntryClass, EntryClass.ToString()));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.NameOnAccount, NameOnAccount));
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.OrderID, OrderID));

            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.OrderID, ReferenceOrderID));

            return sb.ToString();
        }
    }
}
