namespace Common.Utilities.TransactionSessions
{
    /// <summary>
    /// NotFound is 0, so an uninitialized state reads as NotFound.
    /// </summary>
    public enum TransactionSessionStates
    {
        NotFound,
        Initializing,
        Processing,
        Finalizing,
        Canceling,
        Completed,
        PromptingForCard,
        PromptingForCardRemoval
    }
}
