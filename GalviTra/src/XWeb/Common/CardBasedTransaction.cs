/*
 * Base for card transactions that share one request layout. GetRequest writes the full header,
 * amount, invoice and duplicate mode, then one form of card data. Receipt text, device and
 * contactless fields follow, with optional partial approvals. It ends with the EMV flag and, for
 * chip-capable terminals, the fallback flag. GetCardData and GetFallback are virtual, so
 * subclasses can change those parts without rewriting the whole sequence. ValidateRequest adds an
 * amount check to the base checks.
 */
using System.Text;
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
	public abstract class CardBasedTransaction : TransactionBase
	{
		public string Amount = string.Empty;
		public string InvoiceNumber = string.Empty;
		/// <summary>
		/// Duplicate checking is off unless the caller changes it.
		/// </summary>
		public XWebDuplicateMode DuplicateMode = XWebDuplicateMode.CHECKING_OFF;
		public string DeviceEncryptedData = string.Empty;
		public string XWebRsaEncryptedData = string.Empty;
		public XWebReceiptFormat ReceiptFormat = XWebReceiptFormat.TEXT_AND_XML;
		public bool PhysicalCardPresent = true;
		public string ReceiptClerk;
		public string ReceiptHeader;
		public string ReceiptMerchantName;
		public string ReceiptAddress;
		public string ReceiptPhone;
		public string ReceiptLineItems;
		public string ReceiptCopyLabel;
		public string ReceiptFooter;
		public string ReceiptPolicy;
		public string ReceiptCardholderName;
		public string DeviceId;
		public bool EmvFallback;
		public bool EMVTransaction;
		public string ContactlessCapabilities;
		public XWebEnablePartialApprovals PartialApprovals;
		public string ContactlessType = string.Empty;

		protected CardBasedTransaction()
		{
		}

		internal override string GetRequest()
		{
			var sb = new StringBuilder();
			sb.Append(GetHeader(XWebHeaderType.Full));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.Amount, Amount));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.DuplicateMode, XWebTypeStrings.GetXWebTypeString(DuplicateMode)));
			sb.Append(GetCardData());
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptClerk, ReceiptClerk));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptHeader, ReceiptHeader));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptMerchantName, ReceiptMerchantName));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptAddress, ReceiptAddress));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptPhone, ReceiptPhone));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptLineItems, ReceiptLineItems));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFooter, ReceiptFooter));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptPolicy, ReceiptPolicy));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCardholderName, ReceiptCardholderName));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, TransactionBase.GetReceiptFormatForSpec(ReceiptFormat.ToString(), SpecVersion)));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceID, DeviceId));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.Contactless, ContactlessType));
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.ContactlessCapabilities, ContactlessCapabilities));
			// Only Enable adds the field; any other value leaves it out rather than sending a
			// disabled value.
			if (PartialApprovals == XWebEnablePartialApprovals.Enable)
			{
				sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.EnablePartialApprovals, XWebTypeStrings.GetXWebTypeString(XWebEnablePartialApprovals.Enable)));
			}
			// Classes that implement IEmvTransaction always send EMV as true. Other classes send
			// false if EmvFallback is set. Otherwise they send whatever the caller put in
			// EMVTransaction. The field is overwritten, so the change stays after the call.
			if (this is IEmvTransaction)
			{
				EMVTransaction = true;
			}
			else if (EmvFallback)
			{
				EMVTransaction = false;
			}
			sb.Append(TransactionHelper.GetParamValue(XWebRequestFields.EMV, TransactionUtility.BoolToXWebStr(EMVTransaction)));
			sb.Append(GetFallback());
			return sb.ToString();
		}

		protected virtual string GetFallback()
		{
			// Only CHIP track capability sends EMVFallback, as true or false; other capabilities
			// send nothing.
			if (TrackCapabilities == XWebTrackCapabilities.CHIP)
			{
				return TransactionHelper.GetParamValue(XWebRequestFields.EMVFallback, TransactionUtility.BoolToXWebStr(EmvFallback));
			}
			return string.Empty;
		}

		protected virtual string GetCardData()
		{
			// Device-encrypted data wins: when both are set, only DeviceEncryptedData is sent and
			// the RSA data is dropped. When both are empty, no card data is sent.
			if (DeviceEncryptedData != string.Empty)
			{
				return TransactionHelper.GetParamValue(XWebRequestFields.DeviceEncryptedData, DeviceEncryptedData);
			}
			if (XWebRsaEncryptedData != string.Empty)
			{
				return TransactionHelper.GetParamValue(XWebRequestFields.EncryptedData, XWebRsaEncryptedData);
			}
			return string.Empty;
		}

		internal override bool ValidateRequest(out string errorMsg)
		{
			if (!base.ValidateRequest(out errorMsg))
			{
				return false;
			}
			// IsValidAmount is called with false here, while CreditAuth's override uses true.
			if (!TransactionValidate.IsValidAmount(Amount, false))
			{
				errorMsg = "Invalid Amount";
				return false;
			}
			return true;
		}
	}
}
