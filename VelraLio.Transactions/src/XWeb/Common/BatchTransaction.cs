/*
 * Base for batch requests. Subclasses choose BatchTransactionType, and GetRequest turns it into
 * the full header, the batch type string and a Client_Port value picked from the machine's
 * TestMode setting. Subclasses supply the transaction type and any validation.
 */
namespace VelraLio.Transactions.XWeb.Common
{
    using VelraLio.Transactions.Helper;
    using global::Common.Utilities.CommonInterfaces;
    using global::Common.Utilities.Settings;

    /// <summary>
    /// Base class for Batch transactions
    /// </summary>
    internal abstract class BatchTransaction : TransactionBase
    {
        /// <summary>
        /// Written into the request through XWebTypeStrings, so it must be set before GetRequest is
        /// called.
        /// </summary>
        public XWebBatchTransactionType BatchTransactionType;

        protected BatchTransaction(IProcessor processor)
            : base(processor)
        {
        }

        internal override string GetRequest()
        {
            string request = "";
            request += GetHeader(XWebHeaderType.Full);
            request += TransactionHelper.GetParamValue(XWebRequestFields.BatchTransactionType, XWebTypeStrings.GetXWebTypeString(BatchTransactionType));

            // The setting is read from local-machine scope on every GetRequest call. "Test" and
            // "QA" send 28716, while "Production", the PQA and Cert values and any other value
            // send 29716.
            switch (SettingsAccess.Settings.Read("Software\\XLCloud\\TestMode", SettingsAccess.LOCAL_MACHINE))
            {
                case "Production":
                    request += TransactionHelper.GetParamValue("Client_Port", "29716");
                    break;

                case "Test":
                    request += TransactionHelper.GetParamValue("Client_Port", "28716");
                    break;

                case "QA":
                    request += TransactionHelper.GetParamValue("Client_Port", "28716");
                    break;

                case "PQA1":
                case "PQA2":
                case "Cert":
                case "PQA3":
                case "PQA4":
                case "PQA5":
                    request += TransactionHelper.GetParamValue("Client_Port", "29716");
                    break;

                default:
                    request += TransactionHelper.GetParamValue("Client_Port", "29716");
                    break;
            }
            return request;
        }
    }
}
