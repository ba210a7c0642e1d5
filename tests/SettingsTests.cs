/*
 * Checks settings against the registry under a new key named with a fresh GUID for each test, so
 * runs never share keys, and deletes that key in finally. One test writes, reads, deletes and
 * rereads a value through SettingsAccess.Settings. The other writes a user-scoped value through
 * SharedUserSettings set to machine scope and finds it only under the machine hive.
 */
using System;
using Common.Utilities.Settings;
using Microsoft.Win32;
using Xunit;

namespace RCM.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Keeps whatever scope it is given and reports success every time.
        /// </summary>
        private class FixedScopeConfiguration : ISettingsConfiguration
        {
            public SettingScope ScopeForUserSettings { get; set; }

            public bool SetScopeForUserSettings(SettingScope settingScope)
            {
                ScopeForUserSettings = settingScope;
                return true;
            }
        }

        [Fact]
        public void SettingWrittenThroughSettingsAccessReadsBack()
        {
            var key = @"Software\RcmTests" + Guid.NewGuid().ToString("N");
            try
            {
                Assert.True(SettingsAccess.Settings.Write(key + @"\Port", "21113"));
                Assert.Equal("21113", SettingsAccess.Settings.Read(key + @"\Port"));
                Assert.True(SettingsAccess.Settings.Delete(key + @"\Port", SettingScope.Machine));
                Assert.Null(SettingsAccess.Settings.Read(key + @"\Port"));
            }
            finally
            {
                // Passing false means no exception is thrown when the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void SharedUserSettingsKeepUserSettingsMachineWideWhenConfigured()
        {
            var key = @"Software\RcmTests" + Guid.NewGuid().ToString("N");
            var registry = new RegistrySettings();
            var shared = new SharedUserSettings(registry, new FixedScopeConfiguration { ScopeForUserSettings = SettingScope.Machine });
            try
            {
                Assert.True(shared.Write(key + @"\TestMode", "Custom", SettingScope.User));
                Assert.Equal("Custom", registry.Read(key + @"\TestMode", SettingScope.Machine));
                Assert.Null(registry.Read(key + @"\TestMode", SettingScope.User));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key, false);
                // Both hives are cleared, since a wrong scope would have written under the current
                // user.
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }
    }
}
