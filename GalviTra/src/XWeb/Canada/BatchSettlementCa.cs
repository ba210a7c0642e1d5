using GalviTra.Helper;
using GalviTra.XWeb.Common;

namespace GalviTra.XWeb.Canada
{
    /// <summary>
    /// Canada Batch Settlement Transaction
    /// </summary>
    public class BatchSettlementCa : BatchSettlement
    {
        /// <summary>
        /// Create a batch settlement in Canada
        /// </summary>
        public BatchSettlementCa()
        {
            // Runs after the BatchSettlement constructor; request building is otherwise unchanged
            // from the base.
            Country = Countries.Canada;
            Currency = Currencies.CAD;
        }
    }
}
