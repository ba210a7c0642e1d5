/*
 * Canadian debit key change request. The constructor fixes the transaction type, country and
 * currency, and the request is only the full header, with no other fields.
 */
using Common.Utilities.Logging;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;
using VelraLio.XpressLink2.Helper;
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Canada
{
    internal class DebitKeyChangeCa : TransactionBase
    {
        public DebitKeyChangeCa(IProcessor processor)
            : base(processor)
        {
            TranType = XWebTranType.DebitKeyChange;
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }

        internal override string GetRequest()
        {
            return GetHeader(XWebHeaderType.Full);
        }
    }
}
