/*
 * Defines the two setting scopes and a contract for choosing which one user settings use.
 */
namespace Common.Utilities.Settings
{
    internal enum SettingScope
    {
        Machine,
        User,
    }

    internal interface ISettingsConfiguration
    {
        SettingScope ScopeForUserSettings { get; }

        bool SetScopeForUserSettings(SettingScope settingScope);
    }
}
