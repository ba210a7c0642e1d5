/*
 * An update addressed to a session by ID, rendered to text by GetRequestString.
 */
namespace Common.Utilities.TransactionSessions
{
    internal interface ITransactionSessionUpdateRequest
    {
        string SessionId { get; set; }
        string GetRequestString();
    }
}
