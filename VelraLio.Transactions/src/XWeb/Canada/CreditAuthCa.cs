/*
 * Sets country and currency to Canada and CAD when constructed; the authorization logic itself
 * comes from CreditAuth.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Canada
{
	class CreditAuthCa : CreditAuth
	{
		public CreditAuthCa(IProcessor processor) : base(processor)
		{
			Country = Countries.Canada;
			Currency = Currencies.CAD;
		}
	}
}
