namespace Common.Utilities.Settings
{
    /// <summary>
    /// Registry settings that can also list the sub keys of a key; here the name is a key path
    /// only. A missing key has no sub keys.
    /// </summary>
    internal class RegistrySettingsWithSubKeys : RegistrySettings, IRegistrySettingsWithSubKeys
    {
        public string[] GetSubKeyNames(string name, SettingScope scope)
        {
            using (var key = BaseKey(scope).OpenSubKey(name))
            {
                return key?.GetSubKeyNames() ?? new string[0];
            }
        }
    }
}
