/*
 * Exposes a settable Canadian debit element block on implementing transactions.
 */
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Canada
{
    internal interface ICanadianDebitTransaction
    {
        CanadianDebitElements CanadianDebitData { get; set; }
    }
}
