/*
 * Exposes a settable US debit element block on implementing transactions.
 */
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.US
{
    internal interface IUsDebitTransaction
    {
        UsDebitElements UsDebitData { get; set; }
    }
}
