/*
 * Builds a credit return that points back to an earlier transaction. It appends that transaction's
 * ID and the reference order ID to the card-based request. No EMV fallback field is sent.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class CreditReturn : CreditCardBasedTransaction
    {
        public string TransactionId = "";

        protected CreditReturn(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.CreditReturnTransaction;
        }

        internal override string GetRequest()
        {
            var requestString = "";
            requestString += base.GetRequest();

            // These fields are added after all base card fields, and neither is checked for
            // emptiness here.
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId);
            requestString += TransactionHelper.GetParamValue(XWebRequestFields.OrderID, ReferenceOrderID);

            return requestString;
        }

        protected override string GetFallback()
        {
            return "";
        }
    }
}
