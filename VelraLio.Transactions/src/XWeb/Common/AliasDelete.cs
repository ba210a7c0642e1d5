/*
 * Builds an alias delete request for a card: the full header followed by the card data. The
 * transaction type is fixed in the constructor, and validation accepts every request.
 */
namespace VelraLio.Transactions.XWeb.Common
{
    using VelraLio.Transactions.Helper;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// Alias Delete transaction based on credit card number
    /// </summary>
    internal class AliasDelete : CreditCardPurchaseTransaction
    {
        public AliasDelete(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.AliasDeleteTransaction;
        }

        internal override string GetRequest()
        {
            return GetHeader(XWebHeaderType.Full) + GetCardData();
        }

        /// <summary>
        /// No checks are made here, so errorMsg is always empty and the request goes out with
        /// whatever card data is set.
        /// </summary>
        internal override bool ValidateRequest(out string errorMsg)
        {
            errorMsg = "";
            return true;
        }
    }
}
