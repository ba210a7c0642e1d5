/*
 * US EBT voucher clear: the inherited EBT request plus the approval code, voucher serial number
 * and order ID. The cash benefit type is refused.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// Electronic Benefits Voucher Clear
    /// </summary>
    internal class EbtVoucherClearUs : EbtCardBasedTransactionUs
    {
        public EbtVoucherClearUs(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.EBTVoucherClearTransaction;
            Country = Countries.Us;
            Currency = Currencies.USD;

            SendFollowupTransaction = false;
        }

        /// <summary>
        /// Get Base Request plus EBTVoucherClearTransaction Data
        /// </summary>
        /// <returns></returns>
        internal override string GetRequest()
        {
            // AuthApprovalCode and VoucherSerialNumber are declared on EbtCardBasedTransactionUs
            // and must be set by the caller; nothing in this class checks their values.
            return base.GetRequest() + TransactionHelper.GetParamValue(XWebRequestFields.AuthApprovalCode, AuthApprovalCode)
                   + TransactionHelper.GetParamValue(XWebRequestFields.VoucherSerialNumber, VoucherSerialNumber)
                   + TransactionHelper.GetParamValue(XWebRequestFields.OrderID, OrderID);
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // Only the base checks and the benefit type are applied here; the US EBT block is sent
            // without a check of its own.
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            if (EbtType == XWebEbtType.CashBenefit)
            {
                errorMsg = "Cash Benefit not supported for Voucher Clear";
                return false;
            }
            
            return true;
        }
    }
}
