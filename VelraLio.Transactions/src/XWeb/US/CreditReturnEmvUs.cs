/*
 * Presets country Us and currency USD for a CreditReturnEmv; nothing else is overridden.
 */
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.US
{
    internal class CreditReturnEmvUs : XWeb.Common.CreditReturnEmv
    {
        public CreditReturnEmvUs(global::Common.Utilities.CommonInterfaces.IProcessor processor) : base(processor)
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }

    }
}
