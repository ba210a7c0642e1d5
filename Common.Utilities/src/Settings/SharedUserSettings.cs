namespace Common.Utilities.Settings
{
    /// <summary>
    /// Settings where the User scope means "the scope chosen for user settings": when the
    /// configuration says Machine (shared, system wide) user settings are kept machine-wide and
    /// every user sees the same values; when it says User they stay with each user. Machine-scope
    /// settings are passed on unchanged. The store behind it is the registry unless one is given.
    /// </summary>
    internal class SharedUserSettings : ISettings
    {
        private readonly ISettings _settings;
        private readonly ISettingsConfiguration _configuration;

        public SharedUserSettings(ISettingsConfiguration configuration)
            : this(new RegistrySettings(), configuration)
        {
        }

        internal SharedUserSettings(ISettings settings, ISettingsConfiguration configuration)
        {
            _settings = settings;
            _configuration = configuration;
        }

        public string Read(string name, SettingScope scope)
        {
            return _settings.Read(name, Resolve(scope));
        }

        public bool Write(string name, string value, SettingScope scope, string type = "string")
        {
            return _settings.Write(name, value, Resolve(scope), type);
        }

        public bool Delete(string name, SettingScope scope)
        {
            return _settings.Delete(name, Resolve(scope));
        }

        private SettingScope Resolve(SettingScope scope)
        {
            return scope == SettingScope.User ? _configuration.ScopeForUserSettings : scope;
        }
    }
}
