namespace Common.Utilities.Utilities
{
    /// <summary>
    /// Reads and switches the Windows session mode.
    /// </summary>
    internal interface IChangeSessionMode
    {
        WindowsSessionStates QueryState();

        /// <summary>
        /// Set the Windows session state
        /// </summary>
        /// <param name="sessionStates">The new sessions state to set</param>
        /// <returns>True if the state string was valid and the current state differs from it</returns>
        bool SetState(WindowsSessionStates sessionStates);
    }
}
