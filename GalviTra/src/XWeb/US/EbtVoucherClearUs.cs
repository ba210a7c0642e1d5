/*
 * Builds a US EBT voucher clear. It sends the auth approval code and voucher serial number, both
 * declared in the US EBT base, after the inherited request. The constructor sets the voucher clear
 * type, US and USD, and no follow-up. Validation adds a ban on the cash benefit EBT type to the
 * base checks.
 */
using GalviTra.Helper;

namespace GalviTra.XWeb.US
{
    public class EbtVoucherClearUs : EbtCardBasedTransactionUs
    {
        public EbtVoucherClearUs()
            : base()
        {
            TranType = XWebTranType.EBTVoucherClearTransaction;

            // Set Currency or Country
            Country = Countries.Us;
            Currency = Currencies.USD;

            // No FollowupTransaction for this transaction
            SendFollowupTransaction = false;
        }

        #region request
        internal override string GetRequest()
        {
            // The voucher fields come after the whole base request, which already holds the US EBT
            // data, EBT type and PIN block.
            string fullRequest = base.GetRequest();

            // Auth Approval Code
            fullRequest += TransactionHelper.GetParamValue(XWebRequestFields.AuthApprovalCode, AuthApprovalCode);

            // Voucher Serial Number
            fullRequest += TransactionHelper.GetParamValue(XWebRequestFields.VoucherSerialNumber, VoucherSerialNumber);

            return fullRequest;
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // Check base
            if (!base.ValidateRequest(out errorMsg))
            {
                return false;
            }

            // EBT Type Cash Benefit not supported for this transaction
            if (EbtType == XWebEbtType.CashBenefit)
            {
                errorMsg = "Cash Benefit not supported for Voucher Clear";
                return false;
            }

            return true;
        }
        #endregion
    }
}
