namespace BravaTo.Utilities
{
    /// <summary>
    /// A notice for the updater's tray program.
    /// </summary>
    internal interface ITrayAppMessage
    {
        void SendMessageToTrayApp(string message);
    }
}
