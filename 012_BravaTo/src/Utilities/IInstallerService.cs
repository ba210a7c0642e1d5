namespace BravaTo.Utilities
{
    /// <summary>
    /// The installer service's work: Start begins polling the install queue, Stop ends it.
    /// </summary>
    internal interface IInstallerService
    {
        void Start();

        void Stop();
    }
}
