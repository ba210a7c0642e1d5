/*
 * Builds an alias-create request on top of the credit card purchase transaction. It is made of the
 * full header, optional Address and ZipCode, and then card data from GetCardData.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.US
{
    internal class AliasCreate : XWeb.Common.CreditCardPurchaseTransaction
    {
        public AliasCreate(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.AliasCreateTransaction;
        }

        internal override string GetRequest()
        {
            var requestContent = "";

            // Common Transaction-Type Header Fields
            requestContent += GetHeader(global::VelraLio.Transactions.Helper.XWebHeaderType.Full);

            // Address and ZipCode are left out when null or empty.
            if (!string.IsNullOrEmpty(this.Address))
                requestContent += TransactionHelper.GetParamValue(XWebRequestFields.Address, Address);
            if (!string.IsNullOrEmpty(this.ZipCode))
                requestContent += TransactionHelper.GetParamValue(XWebRequestFields.ZipCode, ZipCode);

            requestContent += GetCardData();

            return requestContent;
        }

        /// <summary>
        /// Accepts every request: errorMsg is always empty and the result is always true, so no
        /// field checks run here.
        /// </summary>
        internal override bool ValidateRequest(out string errorMsg)
        {
            errorMsg = "";
            return true;
        }
    }
}
