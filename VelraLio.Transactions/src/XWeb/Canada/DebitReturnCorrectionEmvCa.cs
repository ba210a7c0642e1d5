/*
 * Builds a Canadian EMV debit correction of a return as a debit void: the void request from
 * DebitVoid, then EMV tags, then the encrypted device and RSA data, bank account type, message
 * authentication code and POS sequence number. Validation applies the void rules first and then
 * demands chip data, unless the reason code is the debit card concentrator one.
 */
using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Canada
{
	internal class DebitReturnCorrectionEmvCa : DebitVoid, IEmvTransaction
	{
		public EmvDataElements EmvData { get; set; }
		public XWebDebitAccountType BankAccountType;

		public string DeviceEncryptedData = "";
		public string XWebRsaEncryptedData = "";
		public string MessageAuthenticationCode = "";
		public string PosSequenceNumber = "";

		public DebitReturnCorrectionEmvCa(IProcessor processor) : base(processor)
		{
			TranType = XWebTranType.DebitVoidTransaction;
			EmvData = new EmvDataElements();
			Country = Countries.Canada;
			Currency = Currencies.CAD;
			SendFollowupTransaction = true;
		}

		internal override string GetRequest()
		{
			StringBuilder request = new StringBuilder();

			request.Append(base.GetRequest());

			// The EMV tags are skipped if EmvData was set to null; the device fields after it are
			// appended either way.
			if (EmvData != null)
				request.Append(EmvData.GetFullRequest());
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceEncryptedData, DeviceEncryptedData));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, XWebRsaEncryptedData));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.BankAccountType, XWebTypeStrings.GetXWebTypeString(BankAccountType)));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.MessageAuthenticationCode, MessageAuthenticationCode)); ;
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.POSSequenceNumber, PosSequenceNumber)); ;

			return request.ToString();
		}

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
				return false;

			// With this reason code the chip check is bypassed, so the correction validates with
			// no EMV data at all.
			if (ReasonCode == XWebVoidReasonCode.DebitCardConcentrator)
				return true;

			if (EmvData == null || !EmvData.ValidateChipTransactionFields())
			{
				errorMsg = "Missing EMV data";
				return false;
			}

			return true;
		}

	}
}
