/*
 * Builds and checks a Canadian debit void request in CAD. GetRequest assembles its own field list
 * from a full header rather than reusing the parent request. Amount and most receipt text fields
 * are therefore left out. It adds the transaction ID, Canadian debit data, PIN block, user fields,
 * signature and reason code. ValidateRequest runs the inherited checks, then requires a known
 * reason code and a non-blank transaction ID.
 */
using System;
using System.Text;
using Common.Utilities.Utilities;
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    public class DebitVoidCa : DebitCardBasedTransactionCa
    {
        /// <summary>
        /// Nullable receipt flags: null is passed to GetParamValue as it is, so the caller can
        /// leave these choices unset.
        /// </summary>
        public bool? ReceiptSignatureLine = null;
        public bool? ReceiptDuplicate = null;
        public string UserDefined1 = string.Empty;
        public string UserDefined2 = string.Empty;
        public string UserDefined3 = string.Empty;
        public string TransactionId = string.Empty;
        /// <summary>
        /// Starts as Unknown, which ValidateRequest rejects, so every void needs an explicit reason
        /// code.
        /// </summary>
        public XWebVoidReasonCode ReasonCode = XWebVoidReasonCode.Unknown;
        public string SignatureImage = string.Empty;
        public string ReceiptCopyLabel = string.Empty;


        public DebitVoidCa()
        {
            TranType = XWebTranType.DebitVoidTransaction;
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }

        internal override string GetRequest()
        {
            var request = new StringBuilder();

            // base.GetRequest() is not called, so only the fields listed below are sent.
            request.Append(GetHeader(XWebHeaderType.Full));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DuplicateMode,
                XWebTypeStrings.GetXWebTypeString(DuplicateMode)));
            request.Append(GetCardData());
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, TransactionBase.GetReceiptFormatForSpec(ReceiptFormat.ToString(), SpecVersion)));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceID, DeviceId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Contactless, ContactlessType));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ContactlessCapabilities, ContactlessCapabilities));
            // Canadian debit data is optional; when it is null, its fields are simply omitted.
            if (CanadianDebitData != null)
            {
                request.Append(CanadianDebitData.GetRequest());
            }

            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.PinDataBlock, PinDataBlock));
			
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined1, UserDefined1));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined2, UserDefined2));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined3, UserDefined3));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.SignatureImage, SignatureImage));
            // The format field is added only when there is an image: a non-empty SignatureImage
            // adds SignatureFormat "PNG".
            if (!String.IsNullOrEmpty(SignatureImage))
            {
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.SignatureFormat, "PNG"));
            }
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptSignatureLine, ReceiptSignatureLine));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptDuplicate, ReceiptDuplicate));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReasonCode, XWebTypeStrings.GetXWebTypeString(ReasonCode)));

            return request.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }
            if (ReasonCode == XWebVoidReasonCode.Unknown)
            {
                errorMsg = "Invalid ReasonCode";
                return false;
            }
            // Whitespace-only IDs such as "  " are rejected, not only null or empty ones.
            if (StringUtilities.IsNullOrWhitespace(TransactionId))
            {
                errorMsg = "Invalid TransactionID";
                return false;
            }
            return true;
        }
    }
}
