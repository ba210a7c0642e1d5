/*
 * Builds a US debit void. The whole request is written here rather than taken from the base. It is
 * a full header followed by transaction ID, invoice number, receipt and signature fields, device
 * ID, user-defined fields and the void reason code. The receipt format is sent only when the spec
 * version supports it. A PNG signature format is added only when there is a signature image.
 * ValidateRequest adds two rules to the base checks: a known reason code and a non-blank
 * transaction ID.
 */
using System;
using System.Text;
using GalviTra.Helper;
using GalviTra.XWeb.Common;
using StringUtilities = Common.Utilities.Utilities.StringUtilities;

namespace GalviTra.XWeb.US
{
    public class DebitVoidUs : DebitVoid, IUsDebitTransaction
    {
        public DebitVoidUs()
        {
            TranType = XWebTranType.DebitVoidTransaction;

            // Set Currency and Country
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        #region IUsDebitTransaction
        public UsDebitElements UsDebitData
        { get; set; }
        #endregion

        #region request
        /// <summary>
        /// This does not call base.GetRequest, so any field that DebitVoid's own request would add
        /// appears here only if it is appended below.
        /// </summary>
        internal override string GetRequest()
        {
            var sb = new StringBuilder();

            // Header
            sb.Append(GetHeader(XWebHeaderType.Full));

            // Transaction ID - required
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));

            // Invoice Number
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber));

            // Receipt Format
            if (XWebRequestFeildIsSupported(XWebRequestFields.ReceiptFormat, SpecVersion))
            {
                // The value's ToString result is upper-cased before it is sent.
                sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, ReceiptFormat.ToString().ToUpper()));
            }

            // Device ID
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceID, DeviceId));

            // UserDefined1
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined1, UserDefined1));

            // UserDefined2
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined2, UserDefined2));

            // UserDefined3
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined3, UserDefined3));

            // Signature Image
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.SignatureImage, SignatureImage));

            // Signature Image Format Fixed to "PNG" if we were supplied a Signature Image
            if (!string.IsNullOrEmpty(SignatureImage))
            {
                // The format is always PNG; a null or empty image sends no format field.
                sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.SignatureFormat, "PNG"));
            }

            // Receipt Signature Line
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptSignatureLine, ReceiptSignatureLine));

            // Receipt CopyLabel
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel));

            // Receipt Duplicate
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptDuplicate, ReceiptDuplicate));

            // Reason Code - required
            sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReasonCode, XWebTypeStrings.GetXWebTypeString(ReasonCode)));

            return sb.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // Check base
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // Unknown is rejected, so the reason code that GetRequest converts is always a
            // specific one.
            if (ReasonCode == XWebVoidReasonCode.Unknown)
            {
                errorMsg = "Invalid ReasonCode";
                return false;
            }

            // Null, empty and whitespace-only IDs all fail.
            if (StringUtilities.IsNullOrWhitespace(TransactionId))
            {
                errorMsg = "Invalid TransactionID";
                return false;
            }

            return true;
        }
        #endregion
    }
}
