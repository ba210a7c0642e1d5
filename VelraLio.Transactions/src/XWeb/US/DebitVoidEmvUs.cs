/*
 * EMV debit void in the US namespace. Its constructor only calls the base and sets no country or
 * currency.
 */
namespace VelraLio.Transactions.XWeb.US
{
    using VelraLio.Transactions.Helper;
    using VelraLio.Transactions.XWeb.Common;
    using global::Common.Utilities.CommonInterfaces;

	internal class DebitVoidEmvUs : DebitVoidEmv {
        public DebitVoidEmvUs(IProcessor processor) : base(processor)
        {
        }
    }
}
