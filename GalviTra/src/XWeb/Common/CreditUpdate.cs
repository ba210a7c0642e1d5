/*
 * Builds a credit update on top of UpdateTransaction. The base request comes first, and unless
 * InternalUpdate is set it is followed by shipping date, amounts, invoice number and purchase-card
 * fields. Amounts are sent only when not blank and are formatted first. Validation runs the base
 * checks, then checks each supplied amount with TransactionValidate.IsValidAmount: Amount with the
 * second argument false, tax and gratuity with true.
 */
using Common.Utilities.Utilities;
using GalviTra.Helper;

namespace GalviTra.XWeb.Common
{
    /// <summary>
    /// Credit Update
    /// </summary>
    public abstract class CreditUpdate : UpdateTransaction
    {
        public string Amount = string.Empty;
        public string DestZipCode = string.Empty;
        public string GratuityAmount = string.Empty;
        public string InvoiceNumber = string.Empty;
        public bool InternalUpdate = false;
        public bool PurchaseCard = false;
        public string PoNumber = string.Empty;
        public string ShippingDate = string.Empty;
        public string TaxAmount = string.Empty;

        protected CreditUpdate()
        {
            TranType = XWebTranType.CreditUpdateTransaction;
        }

        internal override string GetRequest()
        {
            var request = string.Empty;
            request += base.GetRequest();

            // With InternalUpdate set, the request is exactly the base request, and none of this
            // class's fields are sent.
            if (InternalUpdate)
            {
                return request;
            }

            if (!string.IsNullOrEmpty(ShippingDate))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.ShippingDate, TransactionFormat.FormatShippingDate(ShippingDate));
            }

            // Whitespace-only amounts such as " " count as absent and are not sent.
            if (!StringUtilities.IsNullOrWhitespace(Amount))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.Amount, TransactionFormat.FormatAmount(Amount));
            }

            if (!StringUtilities.IsNullOrWhitespace(TaxAmount))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.TaxAmount, TransactionFormat.FormatAmount(TaxAmount));
            }

            if (!StringUtilities.IsNullOrWhitespace(GratuityAmount))
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.GratuityAmount, TransactionFormat.FormatAmount(GratuityAmount));
            }

            // The invoice number is always sent, unformatted, even when it is empty.
            request += TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber);

            // The PO number and destination ZIP are sent only for purchase cards.
            if (PurchaseCard)
            {
                request += TransactionHelper.GetParamValue(XWebRequestFields.PONumber, TransactionFormat.FormatPoNumber(PoNumber));
                request += TransactionHelper.GetParamValue(XWebRequestFields.DestZipCode, DestZipCode);
            }

            return request;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // A blank Amount is allowed, which matches GetRequest omitting it.
            if (!StringUtilities.IsNullOrWhitespace(Amount) && !TransactionValidate.IsValidAmount(Amount, false))
            {
                errorMsg = "Invalid Amount";
                return false;
            }

            if (!string.IsNullOrEmpty(TaxAmount) && !TransactionValidate.IsValidAmount(TaxAmount, true))
            {
                errorMsg = "Invalid TaxAmount";
                return false;
            }

            if (!string.IsNullOrEmpty(GratuityAmount) && !TransactionValidate.IsValidAmount(GratuityAmount, true))
            {
                errorMsg = "Invalid GratuityAmount";
                return false;
            }

            return true;
        }
    }
}
