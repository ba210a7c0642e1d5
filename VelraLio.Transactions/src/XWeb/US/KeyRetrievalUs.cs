/*
 * Requests EMV CA key data for the US by sending only the limited header. The type, country and
 * currency are set in the constructor, and validation is left to TransactionBase.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// US EMV Key Data Retrieval transaction
    /// </summary>
    internal class KeyRetrievalUs : TransactionBase
    {
        public KeyRetrievalUs(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.EmvCAKeyRetrievalTransaction;
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        internal override string GetRequest()
        {            
            return GetHeader(XWebHeaderType.Limited);
        }
    }
}
