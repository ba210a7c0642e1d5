/*
 * Debit key change request for the US that sends only the full header. The transaction type,
 * country and currency are set in the constructor, and validation is inherited from
 * TransactionBase.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

    /// <summary>
    /// US Debit Key Change transaction
    /// </summary>
    internal class DebitKeyChangeUs : TransactionBase
    {
        public DebitKeyChangeUs(IProcessor processor) : base(processor)
        {
            TranType = XWebTranType.DebitKeyChange;
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

        internal override string GetRequest()
        {            
            return GetHeader(XWebHeaderType.Full);
        }
    }
}
