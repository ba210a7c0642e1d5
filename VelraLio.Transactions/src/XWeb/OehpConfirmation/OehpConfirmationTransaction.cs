/*
 * Builds a TransactionStatusUpdate request from the limited header and RawResponse, encoded so
 * that any text fits in one parameter value.
 */
#region

using System;
using System.Text;
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

#endregion

namespace VelraLio.Transactions.XWeb.OehpConfirmation
{
    internal class OehpConfirmationTransaction : TransactionBase
    {
        public string RawResponse;
        public OehpConfirmationTransaction(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.TransactionStatusUpdate;
        }

        internal override string GetRequest()
        {
            var reqResult = new StringBuilder();
            reqResult.Append(GetHeader(XWebHeaderType.Limited));
            // RawResponse is UTF-8 encoded and then Base64 encoded, so quotes and line breaks
            // survive. It must be set first, because a null string makes GetBytes throw
            // ArgumentNullException.
            reqResult.Append(TransactionHelper.GetParamValue(XWebRequestFields.RawResponse, Convert.ToBase64String(Encoding.UTF8.GetBytes(RawResponse))));
            return reqResult.ToString();
        }
    }
}
