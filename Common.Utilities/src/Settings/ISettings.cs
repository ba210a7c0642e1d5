/*
 * Reads, writes and deletes named settings. Read and Write default to Machine scope, and Write's
 * type defaults to "string". Delete has no default, so callers must pass a scope.
 */
namespace Common.Utilities.Settings
{
    internal interface ISettings
    {
        string Read(string name, SettingScope scope = SettingScope.Machine);
        bool Write(string name, string value, SettingScope scope = SettingScope.Machine, string type = "string");
        bool Delete(string name, SettingScope scope);
    }
}
