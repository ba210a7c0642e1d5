/*
 * Builds a check verification request from the shared check fields followed by DLNumber and the
 * order ID.
 */
using System.Text;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.Helper;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Check
{
	class CheckVerification : CheckBasedTransaction
	{
		/// <summary>
		/// Internal with no initializer, so it stays null until code in the same assembly sets it.
		/// </summary>
		internal string DLNumber;

		public CheckVerification(IProcessor processor) : base(processor)
		{
			TranType = XWebTranType.CheckVerificationTransaction;
		}

		internal override string GetRequest()
		{
			StringBuilder request = new StringBuilder();
			request.Append(base.GetRequest());
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DLNumber, DLNumber));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.OrderID, OrderID));
			return request.ToString();
		}
	}
}
