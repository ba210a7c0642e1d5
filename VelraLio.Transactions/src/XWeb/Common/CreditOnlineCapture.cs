/*
 * Builds a capture request that refers to an earlier transaction by TransactionId or
 * ReferenceOrderID. The class derives from TransactionBase directly, so only the copy label and
 * duplicate receipt fields are sent, not the full receipt set. Amount, invoice number, shipping
 * date and PO number pass through TransactionFormat helpers before sending, while gratuity, tax
 * and zip go as given. Validation needs a valid amount and at least one of the two references.
 */
#region

using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

#endregion

namespace VelraLio.Transactions.XWeb.Common
{
    internal abstract class CreditOnlineCapture : TransactionBase
    {
        public bool PurchaseCard;
        public string ReceiptCopyLabel;
        public string ReceiptDuplicate;
        public XWebDuplicateMode DuplicateMode = XWebDuplicateMode.CHECKING_OFF;

        public string InvoiceNumber = "";
        public string Amount = "";
        public string ShippingDate = "";
        public string GratuityAmount = "";
        public string PoNumber = "";
        public string DestZipCode = "";
        public string TaxAmount = "";
        public string TransactionId = "";
        public XWebReceiptFormat ReceiptFormat = XWebReceiptFormat.TEXT_AND_XML;


        protected CreditOnlineCapture(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.CreditCaptureTransaction;
        }

        internal override string GetRequest()
        {
            var reqResult = "";
            reqResult += GetHeader(XWebHeaderType.Full);
            reqResult += TransactionHelper.GetParamValue(XWebRequestFields.DuplicateMode,
                XWebTypeStrings.GetXWebTypeString(DuplicateMode));
            reqResult += TransactionHelper.GetParamValue(XWebRequestFields.Amount,
                TransactionFormat.FormatAmount(Amount));
            reqResult += TransactionHelper.GetParamValue(XWebRequestFields.TransactionID, TransactionId);
            // The OrderID field carries ReferenceOrderID, the order being captured, rather than a
            // new order id.
            reqResult += TransactionHelper.GetParamValue(XWebRequestFields.OrderID, ReferenceOrderID);
            reqResult += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat,GetReceiptFormatForSpec(ReceiptFormat.ToString(),SpecVersion));
            reqResult += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel);
            reqResult += TransactionHelper.GetParamValue(XWebRequestFields.ReceiptDuplicate, ReceiptDuplicate);
            // Shipping date and gratuity are sent only when non-empty, while the tax amount below
            // is always passed to GetParamValue, even when empty.
            if (!string.IsNullOrEmpty(ShippingDate))
                reqResult += TransactionHelper.GetParamValue(XWebRequestFields.ShippingDate,
                    TransactionFormat.FormatShippingDate(ShippingDate));
            if (!string.IsNullOrEmpty(GratuityAmount))
                reqResult += TransactionHelper.GetParamValue(XWebRequestFields.GratuityAmount, GratuityAmount);
            reqResult += TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber,
                TransactionFormat.FormatInvoiceNumber(InvoiceNumber));
            // PO number and destination zip are sent only for purchase cards. For other cards they
            // are dropped even if set.
            if (PurchaseCard)
            {
                reqResult += TransactionHelper.GetParamValue(XWebRequestFields.PONumber,
                    TransactionFormat.FormatPoNumber(PoNumber));
                reqResult += TransactionHelper.GetParamValue(XWebRequestFields.DestZipCode, DestZipCode);
            }
            reqResult += TransactionHelper.GetParamValue(XWebRequestFields.TaxAmount, TaxAmount);
            return reqResult;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // The base checks run first, so their message is the one returned when both would
            // fail.
            if (!base.ValidateRequest(out errorMsg)) return false;
            if (!TransactionValidate.IsValidAmount(Amount, false))
            {
                errorMsg = "Invalid Amount";
                return false;
            }

            // Both references may be given. The check fails only when both are null or empty.
            if (string.IsNullOrEmpty(TransactionId) && string.IsNullOrEmpty(ReferenceOrderID))
            {
                errorMsg = "TRANSACTIONID or REFERENCEORDERID is required";
                return false;
            }
            return true;
        }
    }
}
