/*
 * Declares reading, writing and deleting a named setting under a machine or user scope, with Write
 * and Delete returning a bool result.
 */
namespace Common.Utilities.Settings
{
    internal interface ISettings
    {
        string Read(string name, SettingScope scope);

        bool Write(string name, string value, SettingScope scope, string type = "string");

        bool Delete(string name, SettingScope scope);
    }
}
