/*
 * Builds an alias update request from the full header plus only those optional fields that carry a
 * value. Unlike the alias delete and lookup requests, it sends no card data block, and validation
 * accepts every request.
 */
namespace VelraLio.Transactions.XWeb.Common
{
    using System.Text;
    using VelraLio.Transactions.Helper;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// Alias Update transaction
    /// expiration date is an optional field to be passed in
    /// </summary>
    internal class AliasUpdate : CreditCardPurchaseTransaction
    {
        public string ExpDate = "";

        public AliasUpdate(IProcessor processor)
            : base(processor)
        {
            TranType = XWebTranType.AliasUpdateTransaction;
        }

        internal override string GetRequest()
        {
            var request = new StringBuilder();
            request.Append(GetHeader(XWebHeaderType.Full));
            // Alias and ExpDate are skipped when null, empty or whitespace, so leaving ExpDate at
            // its default "" sends no expiration field at all.
            if (!string.IsNullOrWhiteSpace(Alias))
            {
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Alias, Alias));
            }

            if (!string.IsNullOrWhiteSpace(ExpDate))
            {
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ExpDate, ExpDate));
            }

			// The two encrypted fields use an exact comparison with "" rather than a blank check,
			// so a value made only of spaces is still appended.
			if (DeviceEncryptedData != "")
			{
				request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceEncryptedData, DeviceEncryptedData));
			}
			if (XWebRsaEncryptedData != "")
			{
				request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, XWebRsaEncryptedData));
			}
			return request.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            errorMsg = "";
            return true;
        }
    }
}
