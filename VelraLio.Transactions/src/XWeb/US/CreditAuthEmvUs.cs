/*
 * Sets country Us and currency USD on a CreditAuthEmv; everything else is inherited.
 */
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.US
{
    internal class CreditAuthEmvUs : XWeb.Common.CreditAuthEmv
    {
        public CreditAuthEmvUs(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

    }
}
