/*
 * Reads named settings and lists a name's sub-key names within a given scope.
 */
namespace Common.Utilities.Settings
{
    internal interface IRegistrySettingsWithSubKeys
    {
        string[] GetSubKeyNames(string name, SettingScope scope);

        string Read(string name, SettingScope scope);
    }
}
