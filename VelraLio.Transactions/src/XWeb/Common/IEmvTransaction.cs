/*
 * Exposes a settable EMV data element block on implementing transactions.
 */
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.Common
{
    internal interface IEmvTransaction
    {
        EmvDataElements EmvData { get; set; }
    }
}
