/*
 * Sets Canada and Canadian dollars on the EMV debit update in its constructor, with no other
 * change to DebitUpdateEmv.
 */
using Common.Utilities.CommonInterfaces;
using VelraLio.Transactions.Helper;
using VelraLio.Transactions.XWeb.Common;

namespace VelraLio.Transactions.XWeb.Canada
{
    class DebitUpdateEmvCa : DebitUpdateEmv
    {
         public DebitUpdateEmvCa(IProcessor processor) : base(processor)
        {
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
