/*
 * Builds a Canadian debit void by writing the whole request itself instead of extending the
 * card-based request, so only the fields listed in GetRequest are sent. The original is identified
 * by transaction ID or by reference order ID, and the request carries receipt, signature and
 * user-defined fields along with the Canadian debit elements. Validation keeps the inherited
 * Canadian data check.
 */
using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Canada
{
	class DebitVoidCa : DebitCardBasedTransactionCa
	{
		/// <summary>
		/// Both receipt flags stay null until a caller sets them, and are then passed to
		/// GetParamValue as nullable values.
		/// </summary>
		public bool? ReceiptSignatureLine = null;
		public bool? ReceiptDuplicate = null;
		public string UserDefined1 = "";
		public string UserDefined2 = "";
		public string UserDefined3 = "";

		public string TransactionId = "";
		public XWebVoidReasonCode ReasonCode = XWebVoidReasonCode.Unknown;

		public string SignatureImage = "";
		public string ReceiptCopyLabel = "";

		public DebitVoidCa(IProcessor processor) : base(processor)
		{
			TranType = XWebTranType.DebitVoidTransaction;
			Country = Countries.Canada;
			Currency = Currencies.CAD;
		}

		internal override string GetRequest()
		{
			StringBuilder request = new StringBuilder();

			// base.GetRequest() is not called here, so a field added to the card-based request
			// reaches a void only if it is also appended in this method.
			request.Append(GetHeader(XWebHeaderType.Full));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DuplicateMode, XWebTypeStrings.GetXWebTypeString(DuplicateMode)));
			request.Append(GetCardData());
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, GetReceiptFormatForSpec(ReceiptFormat.ToString(), SpecVersion)));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceID, DeviceId));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Contactless, ContactlessType));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ContactlessCapabilities, ContactlessCapabilities));
			
			// The Canadian elements sit between the contactless fields and the PIN block.
			if (CanadianDebitData != null)
			{
				request.Append(CanadianDebitData.GetRequest());
			}

			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.PinDataBlock, PinDataBlock));

			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined1, UserDefined1));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined2, UserDefined2));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserDefined3, UserDefined3));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.SignatureImage, SignatureImage));
			// The PNG format field is added only when a signature image is present.
			if (!string.IsNullOrEmpty(SignatureImage))
			{
				request.Append(TransactionHelper.GetParamValue(XWebRequestFields.SignatureFormat, "PNG"));
			}
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptSignatureLine, ReceiptSignatureLine));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptDuplicate, ReceiptDuplicate));
			request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReasonCode, XWebTypeStrings.GetXWebTypeString(ReasonCode)));
			return request.ToString();
		}

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
				return false;

			// Checked after the base rules, so missing Canadian data is reported before an unset
			// reason code.
			if (ReasonCode == XWebVoidReasonCode.Unknown)
			{
				errorMsg = "Invalid ReasonCode";
				return false;
			}
			// A nonblank ReferenceOrderID is enough to identify the original and the transaction
			// ID is then not checked; with both blank, validation fails.
			if (!string.IsNullOrWhiteSpace(ReferenceOrderID))
				return true;
			else if (string.IsNullOrWhiteSpace(TransactionId))
			{
				errorMsg = "Invalid TransactionID";
				return false;
			}

			return true;
		}
	}
}
