/*
 * Builds a gateway health check request from the limited header plus user and tracking IDs, with
 * no amount or card data. Validation is the inherited TransactionBase check.
 */
#region

using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

#endregion

namespace VelraLio.Transactions.XWeb.GatewayHealthCheck
{
    internal class GatewayHealthCheckTransaction : TransactionBase
    {
        public GatewayHealthCheckTransaction(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.GatewayHealthCheckTransaction;
        }

        internal override string GetRequest()
        {
            var reqResult = new StringBuilder();
            reqResult.Append(GetHeader(XWebHeaderType.Limited));
            // UserID and TrackingID follow the limited header as separate fields.
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.UserID, UserId));
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.TrackingID, TrackingId));
            return reqResult.ToString();
        }
    }
}
