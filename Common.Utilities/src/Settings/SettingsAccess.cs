namespace Common.Utilities.Settings
{
    /// <summary>
    /// The settings every part shares without the container: registry settings in which user
    /// settings follow the shared-settings scope of SettingsConfiguration (see
    /// SharedUserSettings). It uses no Ioc, because Ioc itself starts by reading Mode.
    /// </summary>
    internal static class SettingsAccess
    {
        /// <summary>
        /// The machine-wide scope under the name some callers use.
        /// </summary>
        internal const SettingScope LOCAL_MACHINE = SettingScope.Machine;

        public static readonly ISettingsConfiguration SettingsConfiguration = new XmlSettingsConfiguration();

        public static readonly ISettings Settings = new SharedUserSettings(new RegistrySettings(), SettingsConfiguration);
    }
}
