/*
 * Builds and validates a credit void. It builds its request directly: the full header, then
 * transaction ID, amount, reason code, receipt format, invoice number, order ID and return ID.
 * Each of these goes to GetParamValue with no emptiness check. Validation needs valid header
 * fields and at least one of the transaction ID or the reference order ID; the reason code is not
 * checked.
 */
using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    class CreditVoid : TransactionBase
    {
        public string Amount = "";
        public string TransactionId = "";
        public XWebVoidReasonCode ReasonCode = XWebVoidReasonCode.Unknown;
        public XWebReceiptFormat ReceiptFormat = XWebReceiptFormat.TEXT_AND_XML;
        public string InvoiceNumber = "";
        public string ReturnID = "";

        public CreditVoid(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.CreditVoidTransaction;
        }

        internal override string GetRequest()
        {
            var builder = new StringBuilder();
            builder.Append(GetHeader(XWebHeaderType.Full));
            builder.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));
            builder.Append(TransactionHelper.GetParamValue(XWebRequestFields.Amount, Amount));
            builder.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReasonCode, XWebTypeStrings.GetXWebTypeString(ReasonCode)));
            // The receipt format enum name goes through GetReceiptFormatForSpec with SpecVersion,
            // which picks the string that is sent.
            builder.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, GetReceiptFormatForSpec(ReceiptFormat.ToString(), SpecVersion)));
            builder.Append(TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber));
            builder.Append(TransactionHelper.GetParamValue(XWebRequestFields.OrderID, ReferenceOrderID));
            builder.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReturnID, ReturnID));
            return builder.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if(!ValidHeaderFields(out errorMsg))
                return false;
            // Example: TransactionId "" with ReferenceOrderID "  " fails; setting either one
            // passes.
            if(TransactionId == "" && string.IsNullOrWhiteSpace(ReferenceOrderID))
            {
                errorMsg = "XCTRANSACTIONID or REFERENCEORDERID is required";
                return false;
            }

            return true;
        }
    }
}
