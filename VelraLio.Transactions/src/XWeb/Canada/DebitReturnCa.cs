/*
 * Builds a Canadian debit return that adds the original purchase date and time after the Canadian
 * debit request. When either value is blank, the current local date and time are sent for both.
 */
using System;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Canada
{
	class DebitReturnCa : DebitCardBasedTransactionCa
	{
		public string OriginalPurchaseDate = "";
		public string OriginalPurchaseTime = "";
		public DebitReturnCa(IProcessor processor) : base(processor)
		{
			TranType = XWebTranType.DebitReturnTransaction;
			Country = Countries.Canada;
			Currency = Currencies.CAD;
			SendFollowupTransaction = true;
		}

		internal override string GetRequest()
		{
			string request = base.GetRequest();
			// Both fields are replaced together: a set date with a blank time still sends the
			// present date in MMddyy form and the present time in HHmmss form.
			if (string.IsNullOrWhiteSpace(OriginalPurchaseDate) || string.IsNullOrWhiteSpace(OriginalPurchaseTime))
			{
				request += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseDate, DateTime.Now.ToString("MMddyy"));
				request += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseTime, DateTime.Now.ToString("HHmmss"));
			}
			else
			{
				request += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseDate, OriginalPurchaseDate);
				request += TransactionHelper.GetParamValue(XWebRequestFields.OriginalPurchaseTime, OriginalPurchaseTime);
			}
			return request;
		}
	}
}
