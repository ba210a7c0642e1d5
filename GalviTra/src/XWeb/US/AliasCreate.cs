/*
 * Builds an alias-creation request. It sends only the full header and card data, with no amount,
 * receipt or EMV fields.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class AliasCreate : CreditCardPurchaseTransaction
    {
        public AliasCreate()
        {
            TranType = XWebTranType.AliasCreateTransaction;
        }

        internal override string GetRequest()
        {
            var request = string.Empty;
            request += GetHeader(XWebHeaderType.Full);
            request += GetCardData();
            return request;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // Accepts every request without running the inherited or header checks, and returns an
            // empty message.
            errorMsg = string.Empty;
            return true;
        }
    }
}
