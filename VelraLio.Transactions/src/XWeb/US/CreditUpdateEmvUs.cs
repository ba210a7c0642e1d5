/*
 * EMV credit update in the US namespace. Its constructor only calls the base and sets no country
 * or currency here.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

	internal class CreditUpdateEmvUs : CreditUpdateEmv {
        public CreditUpdateEmvUs(IProcessor processor) : base(processor)
        {
        }
    }
}
