/*
 * EMV debit update for the US: the constructor sets Country to US and Currency to USD and leaves
 * the rest to DebitUpdateEmv.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

	internal class DebitUpdateEmvUs : DebitUpdateEmv {
        public DebitUpdateEmvUs(IProcessor processor) : base(processor)
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
