/*
 * Credit return for the US: the constructor sets Country to US and Currency to USD and leaves
 * request building to CreditReturn.
 */
namespace VelraLio.Transactions.XWeb.US
{
	using VelraLio.Transactions.Helper;
	using VelraLio.Transactions.XWeb.Common;
	using global::Common.Utilities.CommonInterfaces;

	internal class CreditReturnUs : CreditReturn
	{
		public CreditReturnUs(IProcessor processor) : base(processor)
		{
			Country = Countries.Us;
			Currency = Currencies.USD;
		}
	}
}
