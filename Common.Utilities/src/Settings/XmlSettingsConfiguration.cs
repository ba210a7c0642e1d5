using System;

namespace Common.Utilities.Settings
{
    /// <summary>
    /// Keeps the scope for user settings as the setting "ScopeForUserSettings" in the machine-wide
    /// XML settings file (XmlSettings), so every user and process on the workstation follows the
    /// same choice. A missing or unreadable value means Machine, the default scope.
    /// </summary>
    internal class XmlSettingsConfiguration : ISettingsConfiguration
    {
        private const string ScopeSettingName = "ScopeForUserSettings";
        private readonly ISettings _settings = new XmlSettings();

        public SettingScope ScopeForUserSettings
        {
            get
            {
                SettingScope scope;
                if (!Enum.TryParse(_settings.Read(ScopeSettingName, SettingScope.Machine), out scope))
                {
                    scope = SettingScope.Machine;
                }
                return scope;
            }
        }

        public bool SetScopeForUserSettings(SettingScope settingScope)
        {
            return _settings.Write(ScopeSettingName, settingScope.ToString(), SettingScope.Machine);
        }
    }
}
