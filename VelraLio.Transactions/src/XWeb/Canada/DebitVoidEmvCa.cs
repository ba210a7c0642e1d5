/*
 * Extends the Canadian debit void with EMV chip tags, an EMV flag and the reference order ID, and
 * requires valid chip fields once the void checks pass.
 */
using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Canada
{
	class DebitVoidEmvCa : DebitVoidCa, Common.IEmvTransaction
	{
		public EmvDataElements EmvData { get; set; }

		public string EMVIssuerScriptResults = "";
		public string EMVIssuerApplicationData = "";
		public string EMVApplicationCryptogram = "";
		public string EMVCryptogramInformationData = "";
		public string EMVTerminalVerificationResults = "";
		public string EMVTransactionStastusInformation = "";

		public DebitVoidEmvCa(IProcessor processor) : base(processor)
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
			// GetRequest sets EMVTransaction to true as a side effect, so this type always sends
			// the flag as true.
			EMVTransaction = true;
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMV, TransactionUtility.BoolToXWebStr(EMVTransaction)));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.OrderID, ReferenceOrderID));

			return request.ToString();
		}

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
				return false;

			// Runs even when DebitVoidCa accepted the void through ReferenceOrderID, since that
			// early return ends only the base method.
			if (EmvData == null || !EmvData.ValidateChipTransactionFields())
			{
				errorMsg = "Missing EMV data";
				return false;
			}
			return true;
		}
	}
}
