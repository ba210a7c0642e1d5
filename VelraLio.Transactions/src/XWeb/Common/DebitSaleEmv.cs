/*
 * Abstract type with no base type and no members beyond a protected constructor.
 */
using Common.Utilities.CommonInterfaces;

namespace VelraLio.Transactions.XWeb.Common
{
    abstract class DebitSaleEmv
    {
        protected DebitSaleEmv()
        {
        }
    }
}
