/*
 * Builds a credit void directly on TransactionBase. The request holds the full header, transaction
 * ID, amount, reason code, receipt format and invoice number, always appended in that order
 * whether set or not. Validation checks only the header fields and the transaction ID. Unlike the
 * other classes here, it is concrete with a public constructor.
 */
using System.Text;
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Credit Void
    /// </summary>
    public class CreditVoid : TransactionBase
    {
        public string Amount = string.Empty;
        public string TransactionId = string.Empty;
        public XWebVoidReasonCode ReasonCode = XWebVoidReasonCode.Unknown;
        public XWebReceiptFormat ReceiptFormat = XWebReceiptFormat.TEXT_AND_XML;
        public string InvoiceNumber = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public CreditVoid()
        {
            TranType = XWebTranType.CreditVoidTransaction;
        }

        internal override string GetRequest()
        {
            var request = new StringBuilder();

            request.Append(GetHeader(XWebHeaderType.Full));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));
            // Amount is passed through unformatted.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Amount, Amount));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReasonCode, XWebTypeStrings.GetXWebTypeString(ReasonCode)));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, GetReceiptFormatForSpec(ReceiptFormat.ToString(), SpecVersion)));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber));

            return request.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // This uses ValidHeaderFields rather than base.ValidateRequest.
            if (!ValidHeaderFields(out errorMsg))
            {
                return false;
            }
            // The comparison is exactly against the empty string, so the field's default fails
            // until a value is set.
            if (TransactionId == string.Empty)
            {
                errorMsg = "Invalid XCTransactionID";
                return false;
            }
            return true;
        }
    }
}
