/*
 * Extends the debit card transaction with Canadian debit elements, appending them after the base
 * request and requiring them to pass their own check. The sale, return and void subclasses inherit
 * both the extra fields and the extra check.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Canada
{
	class DebitCardBasedTransactionCa : DebitCardBasedTransaction, ICanadianDebitTransaction
	{
		public CanadianDebitElements CanadianDebitData { get; set; }

		public DebitCardBasedTransactionCa(IProcessor processor)
			: base(processor)
		{
			CanadianDebitData = new CanadianDebitElements();
			Country = Countries.Canada;
			Currency = Currencies.CAD;
		}

		internal override string GetRequest()
		{
			// A null base request becomes empty so the Canadian fields can still be appended.
			string request = base.GetRequest() ?? "";
			if (CanadianDebitData != null)
			{
				request += CanadianDebitData.GetRequest();
			}

			return request;
		}

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
				return false;

			// A null object and a failed element check both end here, and any message the elements
			// set is replaced with this fixed text.
			if (CanadianDebitData == null || !CanadianDebitData.ValidateRequest(out errorMsg))
			{
				errorMsg = "No Canadian Data";
				return false;
			}
			return true;
		}
	}
}
