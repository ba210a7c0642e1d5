namespace GalviTra.XWeb.Common
{
    using System;
    using System.Text;
    using GalviTra.Helper;
    using global::Common.Utilities.Utilities;

    /// <summary>
    /// Class for making OfflineHealthAuditTransaction.
    /// </summary>
    public class OfflineHealthAuditTransaction : TransactionBase
    {
        /// <summary>
        /// Is terminal offline capable?
        /// </summary>
        public bool OfflineSupport;

        /// <summary>
        /// Current offline status of terminal.
        /// </summary>
        public string OfflineStatus = string.Empty;

        /// <summary>
        /// Reason for current terminal offline status.
        /// </summary>
        public string OfflineStatusDetail = string.Empty;

        /// <summary>
        /// The date and time of the OfflineHealthAudit event.
        /// </summary>
        public DateTime OfflineDateTime = DateTime.Now;

        /// <summary>
        /// Merchant E-mail Address for status updates.
        /// </summary>
        public string MerchantEmailAddress = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineHealthAuditTransaction"/> class.
        /// </summary>
        public OfflineHealthAuditTransaction()
        {
            this.TranType = XWebTranType.OfflineHealthAuditTransaction;
        }

        /// <summary>
        /// Returns the XML formatted offline health audit request to be sent to the host.
        /// </summary>
        /// <returns>The offline health audit request.</returns>
        internal override string GetRequest()
        {
            var request = new StringBuilder();
            // The full header already adds UserID and TrackingID, so these appear twice in the
            // request.
            request.Append(this.GetHeader(XWebHeaderType.Full));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, this.UserId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TrackingID, this.TrackingId));
            // This flag uses StringUtilities.BoolToStr, while the other flags use
            // TransactionUtility.BoolToXWebStr, so the two helpers' text forms may differ.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.OfflineSupport, StringUtilities.BoolToStr(this.OfflineSupport)));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.OfflineStatus, this.OfflineStatus));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.OfflineStatusDetail, this.OfflineStatusDetail));
            // The timestamp uses two-digit years and 24-hour time in local time. For example, 5
            // March 2024 at 14:07:09 becomes 240305140709.
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.OfflineDateTime, this.OfflineDateTime.ToString("yyMMddHHmmss")));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.MerchantEmailAddress, this.MerchantEmailAddress));
            return request.ToString();
        }

        /// <summary>
        /// Validates offline health audit request.
        /// </summary>
        /// <param name="errorMsg">If this function returns FALSE, this string is populated with the error message explaining the failure of the call.</param>
        /// <returns>true if request passes validation; otherwise false.</returns>
        internal override bool ValidateRequest(out string errorMsg)
        {
            // Only the header fields are checked. The base check for an Unknown transaction type
            // is not run here.
            if (!this.ValidHeaderFields(out errorMsg))
            {
                return false;
            }

            if (String.IsNullOrEmpty(this.OfflineStatus))
            {
                errorMsg = "Invalid Offline Status";
                return false;
            }

            if (String.IsNullOrEmpty(this.OfflineStatusDetail))
            {
                errorMsg = "Invalid Offline Status Detail";
                return false;
            }

            // A timestamp in the future is rejected. Because DateTime.Now defaults to local time,
            // the check is also done in local time.
            if (this.OfflineDateTime > DateTime.Now)
            {
                errorMsg = "Invalid Offline Date Time";
                return false;
            }

            // Empty status, detail or email address each fail with their own message, in this
            // order.
            if (String.IsNullOrEmpty(this.MerchantEmailAddress))
            {
                errorMsg = "Invalid Merchant Email Address";
                return false;
            }

            return true;
        }
    }
}
