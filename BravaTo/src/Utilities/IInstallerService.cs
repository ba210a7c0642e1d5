namespace BravaTo.Utilities
{
    /// <summary>
    /// The installer service's work: Start begins polling the install queue.
    /// </summary>
    internal interface IInstallerService
    {
        void Start();
    }
}
