/*
 * EMV credit sale for the US: the constructor sets Country to US and Currency to USD and leaves
 * everything else to CreditSaleEmv.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

	internal class CreditSaleEmvUs : CreditSaleEmv {
        public CreditSaleEmvUs(IProcessor processor) : base(processor)
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
