/*
 * Sends a Canadian debit void identified by transaction ID and reason code, building its own
 * request from the full header instead of from a card-based transaction.
 */
using System.Text;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.Helper;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Canada
{
	class DebitReversalCa : TransactionBase
	{
		public string TransactionId = "";
		public XWebVoidReasonCode ReasonCode = XWebVoidReasonCode.Unknown;

		public DebitReversalCa(IProcessor processor) : base(processor)
		{
			TranType = XWebTranType.DebitVoidTransaction;
			Country = Countries.Canada;
			Currency = Currencies.CAD;
		}

		internal override string GetRequest()
		{
			StringBuilder request = new StringBuilder();

			// No card or Canadian debit data is sent; the request is only the header, the
			// transaction ID and the reason code.
			request.Append(GetHeader(XWebHeaderType.Full));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReasonCode, XWebTypeStrings.GetXWebTypeString(ReasonCode)));

			return request.ToString();
		}

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
				return false;

			// Unknown is this field's initial value, so a caller must set the reason code
			// explicitly before validation can pass.
			if (ReasonCode == XWebVoidReasonCode.Unknown)
			{
				errorMsg = "Invalid ReasonCode";
				return false;
			}
			if (string.IsNullOrWhiteSpace(TransactionId))
			{
				errorMsg = "Invalid TransactionID";
				return false;
			}

			return true;
		}
	}
}
