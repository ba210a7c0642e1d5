/*
 * US non-EMV debit sale. After the inherited debit request and US debit block, it adds the
 * gratuity, the cash back amount and a receipt tip line setting, and it checks both amounts after
 * the base validation.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// US Non EMV Debit transaction
    /// </summary>
	internal class DebitSaleUs : DebitCardBasedTransactionUs
	{
		public string GratuityAmount = "";
		public string CashBackAmount = "";
		public DebitSaleUs(IProcessor processor) : base(processor)
		{
			TranType = XWebTranType.DebitSaleTransaction;
			Country = Countries.Us;
			Currency = Currencies.USD;
		}

		/// <summary>
		/// Returns the full request message
		/// </summary>
		/// <returns></returns>
		internal override string GetRequest()
        {
            string request = "";
            request += base.GetRequest();
            // The gratuity is passed on every time, even when empty.
            request += TransactionHelper.GetParamValue(XWebRequestFields.GratuityAmount, GratuityAmount);

            // Only the exact string "0.00" is left out. Values such as "", "0" or "0.0" are still
            // appended.
            if (CashBackAmount != "0.00")
            {
				request += TransactionHelper.GetParamValue(XWebRequestFields.CashBackAmount, CashBackAmount);
			}
			// The tip line setting is fixed at FALSE for every debit sale.
			request += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptTipLine, "FALSE");
			
            return request;
        }

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
				return false;

			// Empty amounts are not checked, so only a non-empty value must pass IsValidAmount.
			if (!string.IsNullOrEmpty(GratuityAmount) && !TransactionValidate.IsValidAmount(GratuityAmount, true))
			{
				errorMsg = "Invalid Gratuity Amount";
				return false;
			}
			if (!string.IsNullOrEmpty(CashBackAmount) && !TransactionValidate.IsValidAmount(CashBackAmount, true))
			{
				errorMsg = "Invalid Cashback Amount";
				return false;
			}

			return true;
		}
	}
}
