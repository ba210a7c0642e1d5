/*
 * Exposes the scope used for user settings and changes it, reporting success as a bool.
 */
namespace Common.Utilities.Settings
{
    internal interface ISettingsConfiguration
    {
        SettingScope ScopeForUserSettings { get; }
        bool SetScopeForUserSettings(SettingScope settingScope);
    }
}
