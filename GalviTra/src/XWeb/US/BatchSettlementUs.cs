/*
 * A batch settlement preset to US country and USD currency; all request logic is inherited.
 */
using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.US
{
    public class BatchSettlementUs : BatchSettlement
    {
        public BatchSettlementUs()
        {
            Country = Countries.Us;
            Currency = Currencies.USD;
        }
    }
}
