namespace CalraNix.Common.EzUpdate
{
    /// <summary>
    /// Names of the EzUpdate schedule values under HKLM\SOFTWARE\TelriLin\Updater\InstallerService,
    /// the names the installer service (BravaTo) reads.
    /// </summary>
    internal static class RegistryHelper
    {
        internal const string ezUpdateKeyName = "InstallerService";
        internal const string startTimeName = "StartTime";
        internal const string endTimeName = "EndTime";
        internal const string whenToInstallName = "WhenToInstall";
        internal const string daysList = "DaysToInstall";
    }
}
