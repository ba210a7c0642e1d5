/*
 * Builds a debit void request from scratch on TransactionBase. The request holds the full header,
 * transaction and invoice identifiers, three user-defined values, device ID, signature image,
 * receipt options and reason code. Values are appended whether set or not, and only the signature
 * format depends on another field. Validation runs the base checks, then requires a ReasonCode
 * other than Unknown and a non-blank TransactionId. Because ReasonCode defaults to Unknown,
 * callers must set it.
 */
using System;
using Common.Utilities.Utilities;
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Debit Void
    /// </summary>
    public abstract class DebitVoid : TransactionBase
    {
        /// <summary>
        /// Print the signature line on the receipt
        /// </summary>
        public bool? ReceiptSignatureLine = null;

        /// <summary>
        /// Print the word "Duplicate" on the receipt
        /// </summary>
        public bool? ReceiptDuplicate = null;

        #region DebitVoid amounts
        public String Amount = string.Empty;
        #endregion

        public string TransactionId = string.Empty;
        public string InvoiceNumber = string.Empty;
        public string UserDefined1 = string.Empty;
        public string UserDefined2 = string.Empty;
        public string UserDefined3 = string.Empty;
        public string DeviceId = string.Empty;
        /// <summary>
        /// When non-empty, this also causes SignatureFormat "PNG" to be sent.
        /// </summary>
        public string SignatureImage = string.Empty;

        public XWebReceiptFormat ReceiptFormat = XWebReceiptFormat.TEXT_AND_XML;
        public string ReceiptCopyLabel = string.Empty;
        public XWebVoidReasonCode ReasonCode = XWebVoidReasonCode.Unknown;

        /// <summary>
        /// Constructor
        /// </summary>
        protected DebitVoid()
        {
            TranType = XWebTranType.DebitVoidTransaction;
        }

        /// <summary>
        /// DebitVoidRequest
        /// </summary>
        /// <returns></returns>
        internal override string GetRequest()
        {
            var request = string.Empty;

            request += GetHeader(XWebHeaderType.Full);


            request += TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId);
            request += TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber);
            request += TransactionHelper.GetParamValue(XWebRequestFields.UserDefined1, UserDefined1);
            request += TransactionHelper.GetParamValue(XWebRequestFields.UserDefined2, UserDefined2);
            request += TransactionHelper.GetParamValue(XWebRequestFields.UserDefined3, UserDefined3);
            request += TransactionHelper.GetParamValue(XWebRequestFields.DeviceID, DeviceId);
            request += TransactionHelper.GetParamValue(XWebRequestFields.SignatureImage, SignatureImage);
            // The format "PNG" is added only when an image is supplied, so an empty image sends no
            // format.
            if (!string.IsNullOrEmpty(SignatureImage))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.SignatureFormat, "PNG");
            }

            // The receipt format is mapped for SpecVersion, and the nullable receipt flags are
            // passed to GetParamValue as they are.
            request += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, GetReceiptFormatForSpec(ReceiptFormat.ToString(), SpecVersion));
            request += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptSignatureLine, ReceiptSignatureLine);
            request += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel);
            request += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptDuplicate, ReceiptDuplicate);
            request += TransactionHelper.GetParamValue(XWebRequestFields.ReasonCode, XWebTypeStrings.GetXWebTypeString(ReasonCode));

            return request;
        }

        /// <summary>
        /// ValidateDebitVoid
        /// </summary>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }
            // Unknown is also the field's default, so a void without an explicit reason fails
            // here.
            if (ReasonCode == XWebVoidReasonCode.Unknown)
            {
                errorMsg = "Invalid ReasonCode";
                return false;
            }
            // Whitespace-only IDs are rejected as well as null or empty ones.
            if (StringUtilities.IsNullOrWhitespace(TransactionId))
            {
                errorMsg = "Invalid TransactionID";
                return false;
            }
            return true;
        }
    }
}
