/*
 * Reports offline capability and status with the full header, the user and tracking IDs, and the
 * time the status applies. Validation uses ValidHeaderFields plus checks for a required status,
 * detail and merchant email, and it rejects a timestamp in the future.
 */
#region

using System;
using System.Text;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Utilities;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

#endregion

namespace VelraLio.Transactions.XWeb.OfflineHealthAudit
{
    internal class OfflineHealthAuditTransaction : TransactionBase
    {
        public bool OfflineSupport;
        public string OfflineStatus = "";
        public string OfflineStatusDetail = "";
        /// <summary>
        /// Defaults to local time at construction, which comes before the check in ValidateRequest,
        /// so an untouched default normally passes.
        /// </summary>
        public DateTime OfflineDateTime = DateTime.Now;
        public string MerchantEmailAddress = "";

        public OfflineHealthAuditTransaction(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.OfflineHealthAuditTransaction;
        }

        internal override string GetRequest()
        {
            var reqResult = new StringBuilder();
            reqResult.Append(GetHeader(XWebHeaderType.Full));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.TrackingID, TrackingId));
            // OfflineSupport is turned into text by StringUtilities.BoolToStr, not by the
            // TransactionUtility.BoolToXWebStr that card requests use.
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.OfflineSupport, StringUtilities.BoolToStr(OfflineSupport)));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.OfflineStatus, OfflineStatus));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.OfflineStatusDetail, OfflineStatusDetail));
            // Formatted as twelve digits: two-digit year, month, day, 24-hour hour, minute and
            // second, with no time zone.
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.OfflineDateTime, OfflineDateTime.ToString("yyMMddHHmmss")));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.MerchantEmailAddress, MerchantEmailAddress));
            return reqResult.ToString();
        }

        internal override bool ValidateRequest(out string errorMsg)
        {
            // Calls ValidHeaderFields instead of base.ValidateRequest. The first failing check
            // below sets the message and stops validation.
            if (!ValidHeaderFields(out errorMsg)) return false;
            if (string.IsNullOrEmpty(OfflineStatus))
            {
                errorMsg = "Invalid Offline Status";
                return false;
            }
            if (string.IsNullOrEmpty(OfflineStatusDetail))
            {
                errorMsg = "Invalid Offline Status Detail";
                return false;
            }
            // Compared with local DateTime.Now, so a time set even one second ahead fails, while
            // past times of any age pass.
            if (OfflineDateTime > DateTime.Now)
            {
                errorMsg = "Invalid Offline Date Time";
                return false;
            }
            if (string.IsNullOrEmpty(MerchantEmailAddress))
            {
                errorMsg = "Invalid Merchant Email Address";
                return false;
            }
            return true;
        }
    }
}
