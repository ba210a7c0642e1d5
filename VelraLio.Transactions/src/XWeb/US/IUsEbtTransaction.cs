/*
 * Exposes a settable US EBT element block on implementing transactions.
 */
using VelraLio.Transactions.Helper;

namespace VelraLio.Transactions.XWeb.US
{
    internal interface IUsEbtTransaction
    {
        UsEbtElements UsEbtData { get; set; }
    }
}
