/*
 * Provides a lazily built XML settings store for the "CalraNix" section, kept in a file under the
 * common application data folder whose directory is created on demand. The static constructor sets
 * default utility and IO helpers, which tests can swap in. GenerateEmptyFile seeds six empty
 * machine-scope keys, but only when the file does not yet exist.
 */
using System;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Settings;
using CalraNix.Common.Interfaces.Utilities;
using CalraNix.Common.Utilities;

namespace CalraNix.Common.Implementations.Settings
{
    internal static class CalraNixSettings
    {
        private static IUtilities _utilities;
        private static ISettings _settings;
        private static ICommonIo _commonIo;

        static CalraNixSettings()
        {
            _utilities = new Utilities.Utilities();
            _commonIo = new CommonIo();
        }
        /// <summary>
        /// The store is built on first access and then cached; calling GetSettingsFilePath here
        /// ensures the folder exists before XmlSettings is constructed.
        /// </summary>
        public static ISettings Settings => _settings ?? (_settings = new XmlSettings(GetSettingsFilePath(), "CalraNix"));

        /// <summary>
        /// Passing null settings makes the next Settings access rebuild the XML store with the
        /// injected IO and utilities.
        /// </summary>
        internal static void InjectionForUnitTesting(IUtilities utilities, ISettings settings, ICommonIo commonIo)
        {
            _utilities = utilities;
            _settings = settings;
            _commonIo = commonIo;
        }
        internal static string GetSettingsFilePath()
        {
            var settingFile = _commonIo.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TelriLin", "OEUpdater.settings");
            // Each call checks for the directory and creates it if absent, so resolving the path
            // has a side effect.
            if (!_commonIo.Directory.Exists(_commonIo.Path.GetDirectoryName(settingFile)))
            {
                _utilities.GenerateRecursivePath(_commonIo.Path.GetDirectoryName(settingFile));
            }
            return settingFile;
        }

        internal static void GenerateEmptyFile()
        {
            // The loop body runs once, since both branches break, so it acts as a single existence
            // check.
            while (true)
            {
                if (!_commonIo.File.Exists(GetSettingsFilePath()))
                {
                    Settings.Write("BackupOldServiceExe", String.Empty, SettingScope.Machine, "CalraNix");
                    Settings.Write("CurrentServiceExe", String.Empty, SettingScope.Machine, "CalraNix");
                    Settings.Write("CurrentServiceVersion", String.Empty, SettingScope.Machine, "CalraNix");
                    Settings.Write("NewServiceExe", String.Empty, SettingScope.Machine, "CalraNix");
                    Settings.Write("ServiceLocation", String.Empty, SettingScope.Machine, "CalraNix");
                    Settings.Write("ServiceVersion", String.Empty, SettingScope.Machine, "CalraNix");

                    break;
                }
                break;
            }
        }
    }
}
