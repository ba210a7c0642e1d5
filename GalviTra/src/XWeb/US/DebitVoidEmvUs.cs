/*
 * An EMV debit void that adds nothing and sets no country or currency.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class DebitVoidEmvUs : DebitVoidEmv
    {
        public DebitVoidEmvUs()
        {
        }
    }
}
