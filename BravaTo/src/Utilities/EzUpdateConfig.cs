/*
 * Base for the registry-backed update settings. It supplies the 64-bit registry settings store,
 * the time helper, and the key path that every setting name is appended to.
 */
namespace BravaTo.Utilities
{
    using CalraNix.Common.EzUpdate;
    using Common.Utilities.Ioc;
    using Common.Utilities.Logging;
    using Common.Utilities.Settings;

    internal abstract class EzUpdateConfig
    {
        /// <summary>
        /// Ends with a backslash so a value name can be appended directly, for example SubPath
        /// followed by StartTime.
        /// </summary>
        protected const string SubPath = @"SOFTWARE\TelriLin\Updater\InstallerService\";

        protected readonly ISettings RegistrySettings;
        /// <summary>
        /// Not set here; EzUpdateConfigInstallService assigns it after this constructor runs.
        /// </summary>
        protected ILogger Logger;

        protected readonly ITimeHelper TimeHelper;

        protected EzUpdateConfig()
        {
            this.RegistrySettings = Container.Get<ISettings>("RegistrySettings64");
            this.TimeHelper = Container.Get<ITimeHelper>();
        }
    }
}
