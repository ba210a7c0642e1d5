/*
 * Builds an online capture request from scratch on TransactionBase rather than on the card-based
 * chain. The request holds the full header, duplicate mode, formatted amount, TransactionId,
 * receipt format, optional shipping date and gratuity, invoice number, purchase-card fields and
 * tax, in that order. Validation runs the base checks and then requires a valid Amount and a
 * non-empty TransactionId, stopping at the first failure.
 */
using System.Text;
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Credit Online Capture
    /// </summary>
    public abstract class CreditOnlineCapture : TransactionBase
    {
        public string Amount = string.Empty;
        public string DestZipCode = string.Empty;
        /// <summary>
        /// By default duplicate checking is off unless the caller changes it.
        /// </summary>
        public GalviTra.Helper.XWebDuplicateMode DuplicateMode = XWebDuplicateMode.CHECKING_OFF;
        public string GratuityAmount = string.Empty;
        public string InvoiceNumber = string.Empty;
        public bool PurchaseCard = false;
        public string PoNumber = string.Empty;
        public XWebReceiptFormat ReceiptFormat = XWebReceiptFormat.TEXT_AND_XML;
        public string ShippingDate = string.Empty;
        public string TaxAmount = string.Empty;
        public string TransactionId = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        protected CreditOnlineCapture()
        {
            TranType = XWebTranType.CreditCaptureTransaction;
        }

        internal override string GetRequest()
        {
            var request = new StringBuilder();

            request.Append(GetHeader(XWebHeaderType.Full));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DuplicateMode, XWebTypeStrings.GetXWebTypeString(DuplicateMode)));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.Amount, TransactionFormat.FormatAmount(Amount)));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId));
            // The receipt format name is adapted to SpecVersion by GetReceiptFormatForSpec.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat, GetReceiptFormatForSpec(ReceiptFormat.ToString(), SpecVersion)));

            if (!string.IsNullOrEmpty(ShippingDate))
            {
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.ShippingDate, TransactionFormat.FormatShippingDate(ShippingDate)));
            }
            // GratuityAmount is sent unformatted, unlike Amount.
            if (!string.IsNullOrEmpty(GratuityAmount))
            {
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.GratuityAmount, GratuityAmount));
            }

            // The invoice number is always sent and formatted, even when it is empty.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, TransactionFormat.FormatInvoiceNumber(InvoiceNumber)));

            // The PO number and destination ZIP are sent only when PurchaseCard is set.
            if (PurchaseCard)
            {
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.PONumber, TransactionFormat.FormatPoNumber(PoNumber)));
                request.Append(TransactionHelper.GetParamValue(XWebRequestFields.DestZipCode, DestZipCode));
            }
            // TaxAmount is always appended, unformatted and without an emptiness check.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TaxAmount, TaxAmount));
            return request.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            if (!TransactionValidate.IsValidAmount(Amount, false))
            {
                errorMsg = "Invalid Amount";
                return false;
            }

            // TransactionId is checked only after Amount, so an invalid amount is the error
            // reported when both are wrong.
            if (string.IsNullOrEmpty(TransactionId))
            {
                errorMsg = "TransactionId is required";
                return false;
            }

            return true;
        }
    }
}
