/*
 * Builds EBT card requests by listing the fields itself instead of calling the card-based
 * GetRequest. As a result, the card AID, order ID, partial approvals, EMV, fallback and form
 * factor fields are never sent for these types. The receipt fields are repeated inline in the
 * order TransactionWithReciept emits them, so a change there does not reach this class. EbtType is
 * stored but not written into the request here.
 */
#region

using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

#endregion

namespace VelraLio.Transactions.XWeb.Common
{
    internal abstract class EbtCardBasedTransaction : CardBasedTransaction
    {
        public XWebEbtType EbtType;

        protected EbtCardBasedTransaction(IProcessor processor) : base(processor)
        {
        }

        internal override string GetRequest()
        {
            // The field order matches the card-based body up to the card data, then goes straight
            // to the receipt fields.
            var reqResult = new StringBuilder();
            reqResult.Append(GetHeader(XWebHeaderType.Full));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.Amount, Amount));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.InvoiceNumber, InvoiceNumber));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.DuplicateMode,
                XWebTypeStrings.GetXWebTypeString(DuplicateMode)));
            // GetCardData is the virtual hook, so a subclass override still changes which
            // encrypted data is sent.
            reqResult.Append(GetCardData());
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptClerk, ReceiptClerk));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptHeader, ReceiptHeader));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptMerchantName,
                ReceiptMerchantName));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptAddress, ReceiptAddress));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptPhone, ReceiptPhone));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptLineItems, ReceiptLineItems));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCopyLabel, ReceiptCopyLabel));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFooter, ReceiptFooter));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptPolicy, ReceiptPolicy));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptCardholderName,
                ReceiptCardholderName));
            // The receipt format is resolved for SpecVersion before sending, as on the card-based
            // path.
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ReceiptFormat,GetReceiptFormatForSpec(ReceiptFormat.ToString(),SpecVersion)));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.DeviceID, DeviceId));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.Contactless, ContactlessType));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.ContactlessCapabilities,
                ContactlessCapabilities));
            return reqResult.ToString();
        }
    }
}
