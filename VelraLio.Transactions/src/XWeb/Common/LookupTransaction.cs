/*
 * Looks up an earlier transaction by either its transaction ID or its order ID. GetRequest sends a
 * limited header plus both fields. ValidateRequest runs the header check first, then requires
 * exactly one of the two to be non-blank.
 */
namespace VelraLio.Transactions.XWeb.Common
{
    using System.Text;
    using VelraLio.Transactions.Helper;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// Transaction lookup, lookup a previous transaction
    /// </summary>
    internal class LookupTransaction : TransactionBase {
        public string TransactionId = "";

        public LookupTransaction(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.LookupTransaction;
        }

        internal override string GetRequest()
        {
            var request = new StringBuilder();
            request.Append(GetHeader(XWebHeaderType.Limited));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));
            // The order ID field takes its value from ReferenceOrderID, and both fields are passed
            // on even when one of them is blank.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.OrderID, ReferenceOrderID));
            return request.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!ValidHeaderFields(out errorMsg))
            {
                return false;
            }
            // Example: with both blank, the "required" message is returned. With TransactionId
            // "123" and ReferenceOrderID "A1", the "cannot be sent" message is returned. Only one
            // of them set passes.
            if (string.IsNullOrWhiteSpace(TransactionId) && string.IsNullOrWhiteSpace(ReferenceOrderID))
            {
                errorMsg = "TRANSACTIONID or REFERENCEORDERID is required";
                return false;
            }
            if (!string.IsNullOrWhiteSpace(TransactionId) && !string.IsNullOrWhiteSpace(ReferenceOrderID))
            {
                errorMsg = "TRANSACTIONID and REFERENCEORDERID cannot be sent in the same request.";
                return false;
            }
            return true;
        }
    }
}
