/*
 * Adds ten receipt text fields to a transaction and renders them as request parameters in a fixed
 * order, clerk first and cardholder name last. It renders only these fields and no header, so
 * subclasses such as the card-based request call it partway through and wrap it with their own
 * fields. The fields start null and are passed to GetParamValue as they are.
 */
#region

using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;

#endregion

namespace VelraLio.Transactions.XWeb.Common
{
    internal class TransactionWithReciept : TransactionBase
    {
        /// <summary>
        /// These fields are left null by default, and nothing here requires any of them to be set.
        /// </summary>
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
        

        internal TransactionWithReciept(IProcessor processor) : base(processor)
        {
        }

        /// <summary>
        /// Returns only the receipt parameters. ValidateRequest is not overridden, so none of these
        /// fields is checked.
        /// </summary>
        internal override string GetRequest()
        {
            var reqResult = new StringBuilder();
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
            return reqResult.ToString();
        }
    }
}
