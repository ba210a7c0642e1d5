namespace GalviTra.XWeb.Common
{
    using System.Text;
    using GalviTra.Helper;

    /// <summary>
    /// Class for making credit gateway health check transactions.
    /// </summary>
    public class GatewayHealthCheckTransaction : TransactionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GatewayHealthCheckTransaction"/> class.
        /// </summary>
        public GatewayHealthCheckTransaction()
        {
            TranType = XWebTranType.GatewayHealthCheckTransaction;
        }

        /// <summary>
        /// Returns the XML formatted gateway health check request to be sent to the host.
        /// </summary>
        /// <returns>The gateway health check request.</returns>
        internal override string GetRequest()
        {
            // The limited header already adds UserID and TrackingID, so these two lines add both
            // fields a second time.
            var request = new StringBuilder();
            // The limited header sends credentials and the transaction type but leaves out the
            // industry, capability, POS, country and currency fields.
            request.Append(GetHeader(XWebHeaderType.Limited));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            request.Append(TransactionHelper.GetParamValue(XWebRequestFields.TrackingID, TrackingId));
            return request.ToString();
        }
    }
}
