/*
 * EMV credit void for the US: the constructor sets Country to US and Currency to USD and leaves
 * everything else to CreditVoidEmv.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

	internal class CreditVoidEmvUs : CreditVoidEmv {
        public CreditVoidEmvUs(IProcessor processor) : base(processor)
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
