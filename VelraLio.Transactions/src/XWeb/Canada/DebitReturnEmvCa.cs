/*
 * Adds EMV chip data to the Canadian debit return, appended after the return's date, time and
 * Canadian debit fields.
 */
using System.Text;
using VelraLio.Transactions.Helper;
using Common.Utilities.Utilities;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Canada
{
	class DebitReturnEmvCa : DebitReturnCa, Common.IEmvTransaction
	{
		public EmvDataElements EmvData { get; set; }
		public DebitReturnEmvCa(IProcessor processor) : base(processor)
		{
			EmvData = new EmvDataElements();
			Country = Countries.Canada;
			Currency = Currencies.CAD;
		}

		internal override string GetRequest()
		{
			StringBuilder request = new StringBuilder();

			request.Append(base.GetRequest());

			if (EmvData != null)
				request.Append(EmvData.GetFullRequest());

			return request.ToString();
		}

		internal override bool ValidateRequest(out string errorMsg)
		{
			// The AID screen runs before any base validation, so an unsupported card reports this
			// message first; an empty CardAid skips the screen.
			if(!string.IsNullOrEmpty(CardAid) &&  !CardDataUtilities.IsAidAllowedforDebitSale(CardAid))
			{
				errorMsg = "Card Not Supported for Debit Transactions.";
				return false;
			}


			if (!base.ValidateRequest(out errorMsg))
				return false;

			// Reached only after the return and Canadian debit checks have passed.
			if (EmvData == null || !EmvData.ValidateChipTransactionFields())
			{
				errorMsg = "Missing EMV data";
				return false;
			}

			return true;
		}
	}
}
