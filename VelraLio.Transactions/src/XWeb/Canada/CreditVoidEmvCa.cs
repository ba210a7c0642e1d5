/*
 * Fixes the EMV credit void to Canada and CAD at construction; all other behavior comes from
 * CreditVoidEmv.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Canada
{
	class CreditVoidEmvCa : CreditVoidEmv
	{
		public CreditVoidEmvCa(IProcessor processor) : base(processor)
		{
			Country = Countries.Canada;
			Currency = Currencies.CAD;
		}
	}
}
