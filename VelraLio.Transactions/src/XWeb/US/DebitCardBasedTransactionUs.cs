/*
 * Adds US debit PIN data to a card-based debit transaction. The request is the base request
 * followed by the US debit block, and validation runs the base checks before checking that block.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// US Non EMV Debit transaction
    /// </summary>
	internal class DebitCardBasedTransactionUs : DebitCardBasedTransaction, IUsDebitTransaction
	{
		public UsDebitElements UsDebitData { get; set; }
		public DebitCardBasedTransactionUs(IProcessor processor) : base(processor)
		{
			UsDebitData = new UsDebitElements();
			Country = Countries.Us;
			Currency = Currencies.USD;
		}

		/// <summary>
		/// Returns the full request message
		/// </summary>
		/// <returns></returns>
		internal override string GetRequest()
        {
            // A null base request is treated as empty, so the US debit block is still appended.
            string request = base.GetRequest() ?? "";
	        request += UsDebitData.GetRequest();
            return request;
        }

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
				return false;

			// Any message set by UsDebitData.ValidateRequest is replaced with this fixed text, and
			// a null UsDebitData gives the same result.
			if (UsDebitData == null || !UsDebitData.ValidateRequest(out errorMsg))
			{
				errorMsg = "No US Debit PIN Data";
				return false;
			}

			return true;
		}
	}
}
