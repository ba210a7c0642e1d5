namespace BravaTo.Utilities
{
    /// <summary>
    /// Reads the install queue and schedules and runs the chosen package's install.
    /// </summary>
    internal interface IEzUpdateHandler
    {
        void CheckForAndHandleMessages();
    }
}
