/*
 * Where a setting is kept: Machine at 0, the default value, or User at 1.
 */
namespace Common.Utilities.Settings
{
    internal enum SettingScope
    {
        Machine = 0,
        User = 1
    }
}
