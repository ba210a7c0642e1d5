namespace BravaTo.Models
{
    using System.Reflection;

    using Common.Utilities.Logging;

    /// <summary>
    /// Reports the name "BravaTo" and the full assembly version to the remote log.
    /// </summary>
    internal class OEUInstallerServiceRemoteLogger : RemoteLogger
    {
        internal override string GetName()
        {
            return "BravaTo";
        }

        internal override string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
