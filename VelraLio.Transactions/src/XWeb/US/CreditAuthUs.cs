/*
 * Sets country Us and currency USD on a CreditAuth; request building is inherited.
 */
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.US
{
    internal class CreditAuthUs : XWeb.Common.CreditAuth
    {
        public CreditAuthUs(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
