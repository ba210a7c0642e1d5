/*
 * Sends a BINLookup request made of the full header and card data only, with no amount or receipt
 * fields.
 */
#region

using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

#endregion

namespace VelraLio.Transactions.XWeb.Common
{
    internal class BINLookup : CreditCardBasedTransaction
    {
        public BINLookup(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.BINLookupTransaction;
        }
        
        internal override string GetRequest()
        {
            var reqResult = "";
            reqResult += GetHeader(XWebHeaderType.Full);
            reqResult += GetCardData();

            return reqResult;
        }
        /// <summary>
        /// Always succeeds with an empty message and never calls base validation, so no amount or
        /// header check applies to this type.
        /// </summary>
        internal override bool ValidateRequest(out string errorMsg)
        {
            errorMsg = "";
            return true;
        }
    }
}
