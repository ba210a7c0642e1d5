/*
 * Provides a process-wide settings store backed by an XML file under the common application data
 * folder. The store is built on the first read of Settings. GetSettingsFilePath builds the file
 * path and creates its folder if it is absent, so anything that asks for the path also ensures the
 * folder exists. GenerateEmptyFile writes a set of machine-scope keys only when the file is not
 * yet on disk. The IO, utility and settings dependencies sit in static fields that tests can
 * replace, and a replacement affects every later call.
 */
using CalraNix.Common.Constants;
using CalraNix.Common.Interfaces.Utilities;
using CalraNix.Common.Utilities;
using Common.Utilities.CommonImplementations;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Settings;
using System;

namespace CalraNix.Common.Implementations.Settings
{
    internal static class CalraNixSettings
    {
        private static IUtilities _utilities = new Utilities.Utilities();
        private static ISettings _settings;
        private static ICommonIo _commonIo = new CommonIo();

        public static ISettings Settings
        {
            get
            {
                // The store is created once and then reused, so the path lookup and any folder
                // creation happen only on this first read.
                return _settings ?? (_settings = new XmlSettings(GetSettingsFilePath(), "<settings-name>"));
            }
        }

        /// <summary>
        /// Replaces all three dependencies together; passing null for settings makes the next
        /// Settings read rebuild the XML store through the injected IO and utilities.
        /// </summary>
        internal static void InjectionForUnitTesting(IUtilities utilities, ISettings settings, ICommonIo commonIo)
        {
            _utilities = utilities;
            _settings = settings;
            _commonIo = commonIo;
        }

        internal static string GetSettingsFilePath()
        {
            var settingsFilePath = _commonIo.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SettingsFile.BasePath, SettingsFile.SettingsFileName);
            // The check uses the folder part of the combined path, for example
            // CommonApplicationData\BasePath for the file
            // CommonApplicationData\BasePath\SettingsFileName.
            if (!_commonIo.Directory.Exists(_commonIo.Path.GetDirectoryName(settingsFilePath)))
            {
                _utilities.GenerateRecursivePath(_commonIo.Path.GetDirectoryName(settingsFilePath));
            }

            return settingsFilePath;
        }

        internal static void GenerateEmptyFile()
        {
            // When the file already exists, nothing is written, so existing values are never
            // overwritten.
            if (!_commonIo.File.Exists(GetSettingsFilePath()))
            {
                Settings.Write(SettingsFile.LastPhoneHome, "", SettingScope.Machine, SettingsFile.LastPhoneHome);
                Settings.Write(SettingsFile.SyncSettingsTimeSpan, "", SettingScope.Machine, SettingsFile.SyncSettingsTimeSpan);
                Settings.Write(SettingsFile.LastFullDownload, "", SettingScope.Machine, SettingsFile.LastFullDownload);
                Settings.Write(SettingsFile.LastError, "", SettingScope.Machine, SettingsFile.LastError);
                Settings.Write(SettingsFile.InstallingError, "", SettingScope.Machine, SettingsFile.InstallingError);
                Settings.Write(SettingsFile.CurrentlyInstalling, "", SettingScope.Machine, SettingsFile.CurrentlyInstalling);
                Settings.Write(SettingsFile.LastPhoneHome, "", SettingScope.Machine, SettingsFile.LastPhoneHome);
                Settings.Write(SettingsFile.LastSync, "", SettingScope.Machine, SettingsFile.LastSync);
            }
        }
    }
}
