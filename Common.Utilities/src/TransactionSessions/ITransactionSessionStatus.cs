/*
 * Mutable status of one transaction session: its ID, its processing state and its cancellation
 * state.
 */
namespace Common.Utilities.TransactionSessions
{
    internal interface ITransactionSessionStatus
    {
        string SessionId { get; set; }
        TransactionSessionStates SessionState { get;  set; }
        TransactionSessionCancelationStates SessionCancelationState { get; set; }
    }
}
