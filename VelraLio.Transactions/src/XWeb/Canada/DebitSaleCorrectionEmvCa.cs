/*
 * Builds a Canadian EMV debit correction of a sale as a debit void that carries encrypted device
 * data, bank account type, message authentication code, POS sequence number and chip data.
 * Validation requires the void rules and then valid chip fields, with no exception for any reason
 * code.
 */
using System.Text;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.Transactions.Helper;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Canada
{
	class DebitSaleCorrectionEmvCa : DebitVoid, IEmvTransaction
	{
		public EmvDataElements EmvData { get; set; }

		public XWebDebitAccountType BankAccountType;

		public string DeviceEncryptedData = "";
		public string XWebRsaEncryptedData = "";
		public string MessageAuthenticationCode = "";
		public string PosSequenceNumber = "";

		public DebitSaleCorrectionEmvCa(IProcessor processor) : base(processor)
		{
			TranType = XWebTranType.DebitVoidTransaction;
			// EmvData starts non-null, so the chip check fails only when its fields are incomplete
			// or a caller sets it to null.
			EmvData = new EmvDataElements();

			Country = Countries.Canada;
			Currency = Currencies.CAD;
			SendFollowupTransaction = true;
		}

		internal override string GetRequest()
		{
			StringBuilder request = new StringBuilder();

			// Unlike DebitReturnCorrectionEmvCa, these device fields come before the void request
			// from base.GetRequest(), and the EMV tags come last.
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceEncryptedData, DeviceEncryptedData));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, XWebRsaEncryptedData));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, XWebTypeStrings.GetXWebTypeString(BankAccountType)));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.MessageAuthenticationCode, MessageAuthenticationCode)); ;
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.POSSequenceNumber, PosSequenceNumber)); ;
			request.Append(base.GetRequest());

			if (EmvData != null)
				request.Append(EmvData.GetFullRequest());

			return request.ToString();
		}

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
				return false;

			if (EmvData == null || !EmvData.ValidateChipTransactionFields())
			{
				errorMsg = "Missing EMV data";
				return false;
			}

			return true;
		}
	}
}
