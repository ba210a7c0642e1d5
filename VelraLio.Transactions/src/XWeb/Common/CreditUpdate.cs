/*
 * Builds a credit update request for an existing transaction. GetRequest starts from the update
 * request. When InternalUpdate is set it returns that unchanged. Otherwise it appends the amount,
 * tax, gratuity and shipping fields that hold text, then the invoice number and order ID every
 * time, and the PO number and destination zip only for purchase cards. ValidateRequest runs the
 * base checks, then validates each amount only when it is present.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class CreditUpdate : UpdateTransaction
    {
        public bool PurchaseCard;
        public bool InternalUpdate;
        public string Amount = "";
        public string ShippingDate = "";
        public string GratuityAmount = "";
        public string TaxAmount = "";
        public string DestZipCode = "";
        public string PoNumber = "";
        public string InvoiceNumber = "";
        
        protected CreditUpdate(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.CreditUpdateTransaction;
        }

        internal override string GetRequest()
        {
            var requestString = "";

            requestString += base.GetRequest();
            // An internal update sends none of the fields below, not even the order ID.
            if(InternalUpdate)
                return requestString;

            if(!string.IsNullOrEmpty(ShippingDate))
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.ShippingDate, TransactionFormat.FormatShippingDate(ShippingDate));

            // The amounts use IsNullOrWhiteSpace, so "  " is left out. The shipping date uses
            // IsNullOrEmpty, so a whitespace date is still formatted and sent.
            if(!string.IsNullOrWhiteSpace(Amount))
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.Amount, TransactionFormat.FormatAmount(Amount));

            if(!string.IsNullOrWhiteSpace(TaxAmount))
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.TaxAmount, TransactionFormat.FormatAmount(TaxAmount));

            if(!string.IsNullOrWhiteSpace(GratuityAmount))
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.GratuityAmount, TransactionFormat.FormatAmount(GratuityAmount));

            requestString += TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber);

            // For purchase cards, PO number and destination zip are sent together even when empty;
            // for other cards they are not sent.
            if(PurchaseCard)
            {
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.PONumber, TransactionFormat.FormatPoNumber(PoNumber));
                requestString += TransactionHelper.GetParamValue(XWebRequestFields.DestZipCode, DestZipCode);
            }

            requestString += TransactionHelper.GetParamValue(XWebRequestFields.OrderID, ReferenceOrderID);

            return requestString;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            if(!base.ValidateRequest(out errorMsg))
                return false;
            // Amount is checked with false as the second argument, while tax and gratuity use
            // true; TransactionValidate decides what that flag allows. Tax and gratuity use
            // IsNullOrEmpty here, so a whitespace value is still validated even though GetRequest
            // would leave it out.
            if(!string.IsNullOrWhiteSpace(Amount) && !TransactionValidate.IsValidAmount(Amount, false))
            {
                errorMsg = "Invalid Amount";
                return false;
            }
            if(!string.IsNullOrEmpty(TaxAmount) && !TransactionValidate.IsValidAmount(TaxAmount, true))
            {
                errorMsg = "Invalid TaxAmount";
                return false;
            }
            if(!string.IsNullOrEmpty(GratuityAmount) && !TransactionValidate.IsValidAmount(GratuityAmount, true))
            {
                errorMsg = "Invalid GratuityAmount";
                return false;
            }

            return true;
        }
    }
}
