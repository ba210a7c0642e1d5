/*
 * Cancellation progress of a session; None is 0 and so is the default value.
 */
namespace Common.Utilities.TransactionSessions
{
    public enum TransactionSessionCancelationStates
    {
        None,
        Requested,
        Confirmed,
        Failed
    }
}
