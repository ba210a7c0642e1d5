/*
 * Sets the inherited EMV debit update to Canada and CAD.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
	public class DebitUpdateEmvCa : DebitUpdateEmv
	{
		public DebitUpdateEmvCa()
		{
			Country = Countries.Canada;
			Currency = Currencies.CAD;
		}
	}
}
