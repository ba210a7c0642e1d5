/*
 * Declares a monitor contract with start and stop calls and a way to pass transaction session
 * update requests.
 */
using Common.Utilities.TransactionSessions;

namespace VelraLio.XpressLink2.Interfaces
{
    internal interface IProcessMonitor
    {
        void StartMonitor();
        void SendUpdate(ITransactionSessionUpdateRequest update);
        void StopMonitor();
    }
}
