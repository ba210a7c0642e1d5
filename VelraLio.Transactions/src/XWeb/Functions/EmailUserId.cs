/*
 * Builds the EmailUserId function request from the inherited function header followed by
 * EmailAddress. No UserID or Password field is added.
 */
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Functions
{
    internal class EmailUserId : FunctionBase
    {
        public string EmailAddress;

        public EmailUserId(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            FunctionType = XWebFunctionType.EmailUserId;
        }

        /// <summary>
        /// The request is rebuilt from the field's current value on every call.
        /// </summary>
        internal override string GetRequest()
        {
            var requestContent = new System.Text.StringBuilder();
            requestContent.Append(GetHeader(global::VelraLio.Transactions.Helper.XWebHeaderType.Function));

            // Add the EmailUserId fields

            requestContent.Append(TransactionHelper.GetParamValue(
                XWebRequestFields.EmailAddress, EmailAddress));

            return requestContent.ToString();
        }
    }
}
