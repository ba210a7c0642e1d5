/*
 * Debit update in the US namespace. Its constructor only calls the base and sets no country or
 * currency.
 */
using global::Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;

    internal class DebitUpdateUs : DebitUpdate
    {
        public DebitUpdateUs(IProcessor processor) : base(processor)
        {
        }
    }
}
