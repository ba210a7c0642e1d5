using System;
using Microsoft.Win32;

namespace Common.Utilities.Settings
{
    /// <summary>
    /// Keeps settings as registry values: Machine scope in HKEY_LOCAL_MACHINE, User scope in
    /// HKEY_CURRENT_USER. A name is a key path followed by the value name, for example
    /// "Software\XLCloud\TestMode" is the value TestMode of the key Software\XLCloud. Values are
    /// stored as strings; a missing key or value reads as null.
    /// </summary>
    internal class RegistrySettings : ISettings
    {
        public string Read(string name, SettingScope scope)
        {
            string keyPath, valueName;
            Split(name, out keyPath, out valueName);
            using (var key = BaseKey(scope).OpenSubKey(keyPath))
            {
                return key?.GetValue(valueName)?.ToString();
            }
        }

        public bool Write(string name, string value, SettingScope scope, string type = "string")
        {
            string keyPath, valueName;
            Split(name, out keyPath, out valueName);
            try
            {
                using (var key = BaseKey(scope).CreateSubKey(keyPath))
                {
                    key.SetValue(valueName, value ?? string.Empty, RegistryValueKind.String);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A value that is already missing counts as deleted.
        /// </summary>
        public bool Delete(string name, SettingScope scope)
        {
            string keyPath, valueName;
            Split(name, out keyPath, out valueName);
            try
            {
                using (var key = BaseKey(scope).OpenSubKey(keyPath, true))
                {
                    key?.DeleteValue(valueName, false);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected static RegistryKey BaseKey(SettingScope scope)
        {
            return scope == SettingScope.User ? Registry.CurrentUser : Registry.LocalMachine;
        }

        private static void Split(string name, out string keyPath, out string valueName)
        {
            var last = name.LastIndexOf('\\');
            keyPath = last < 0 ? string.Empty : name.Substring(0, last);
            valueName = name.Substring(last + 1);
        }
    }
}
