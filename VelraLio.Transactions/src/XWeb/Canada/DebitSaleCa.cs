/*
 * Adds gratuity and cash-back amounts to the Canadian debit sale request and checks their format
 * when they are present.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Canada
{
	class DebitSaleCa : DebitCardBasedTransactionCa
	{
		public string GratuityAmount = "";
		public string CashBackAmount = "";

		public DebitSaleCa(IProcessor processor) : base(processor)
		{
			TranType = XWebTranType.DebitSaleTransaction;
			Country = Countries.Canada;
			Currency = Currencies.CAD;
			SendFollowupTransaction = true;
		}

		internal override string GetRequest()
		{
			string request =  "";
			request += base.GetRequest();
			request += TransactionHelper.GetParamValue(XWebRequestFields.GratuityAmount, GratuityAmount);
			// Only the exact text 0.00 suppresses the cash-back field; an empty string or 0 is
			// still passed to GetParamValue.
			if (CashBackAmount != "0.00")
				request += TransactionHelper.GetParamValue(XWebRequestFields.CashBackAmount, CashBackAmount); ;
			return request;
		}

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
				return false;
			// Empty amounts skip the check; a nonempty gratuity must pass IsValidAmount.
			if (!string.IsNullOrEmpty(GratuityAmount) && !TransactionValidate.IsValidAmount(GratuityAmount, true))
			{
				errorMsg = "Invalid GratuityAmount";
				return false;
			}

			// Checked after gratuity, so when both amounts are bad only the gratuity error is
			// reported.
			if (!string.IsNullOrEmpty(CashBackAmount) && !TransactionValidate.IsValidAmount(CashBackAmount, true))
			{
				errorMsg = "Invalid CashBackAmount";
				return false;
			}
			
			return true;
		}
	}
}
