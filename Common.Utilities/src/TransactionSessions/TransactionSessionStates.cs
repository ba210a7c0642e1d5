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
        PromptingForCardRemoval,
        /// <summary>The pin pad is no longer waiting on the cardholder.</summary>
        Idle,
        /// <summary>
        /// The session has left RCM's active list and is kept only in its completed history.
        /// </summary>
        Removed
    }
}
