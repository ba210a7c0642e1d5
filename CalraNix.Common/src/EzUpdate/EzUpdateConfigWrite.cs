/*
 * Writes the EzUpdate install schedule to machine-scope settings. Each setter turns its value into
 * a string, logs it at debug level and writes it under a path built from the constants of
 * EzUpdateConfig and RegistryHelper. A failed write is logged and rethrown, so the caller still
 * sees the exception.
 */
using System;
using System.Collections.Generic;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Security;
using Common.Utilities.Security.Data;
using Common.Utilities.Settings;

namespace CalraNix.Common.EzUpdate
{
    /// <summary>
    /// Provides functionality for writing values to the EzUpdate configuration.
    /// </summary>
    internal class EzUpdateConfigWrite : EzUpdateConfigTrayApp, IEzUpdateConfigWrite
    {
        /// <inheritdoc />
        public void SetStartTime(DateTime value)
        {
            // Times are stored as text in TimeHelper.TimeFormat, so whatever reads them back must
            // parse that same format.
            var startTime = value.ToString(TimeHelper.TimeFormat);

            try
            {
                Logger.Log($"EzUpdate: Setting start time to {startTime}.", LoggingLevel.Debug);
                // StartTimeRegistryPath formatted with the key name InstallerService gives
                // SOFTWARE\TelriLin\Updater\InstallerService\StartTime. The last argument names
                // the value written.
                RegistrySettings.Write(string.Format(StartTimeRegistryPath, RegistryHelper.ezUpdateKeyName), startTime, SettingScope.Machine, RegistryHelper.startTimeName);
            }
            catch (Exception ex)
            {
                // The error entry carries an empty sensitive message and the detail goes through
                // LogException. The bare throw then rethrows the original exception with its stack
                // trace intact.
                Logger.Log(SensitiveString.Empty, LoggingLevel.Error);
                Logger.LogException(ex, true);
                throw;
            }
        }

        /// <inheritdoc />
        public void SetEndTime(DateTime value)
        {
            var endTime = value.ToString(TimeHelper.TimeFormat);

            try
            {
                Logger.Log($"EzUpdate: Setting end time to {endTime}.", LoggingLevel.Debug);
                RegistrySettings.Write(string.Format(EndTimeRegistryPath, RegistryHelper.ezUpdateKeyName), endTime, SettingScope.Machine, RegistryHelper.endTimeName);
            }
            catch (Exception ex)
            {
                Logger.Log(SensitiveString.Empty, LoggingLevel.Error);
                Logger.LogException(ex, true);
                throw;
            }
        }

        /// <inheritdoc />
        public void SetWhenToInstall(InstallationOptions whenToInstall)
        {
            try
            {
                Logger.Log($"EzUpdate: Setting When To Install to {whenToInstall}.", LoggingLevel.Debug);
                // The option is stored by its enum name, for example Undefined, which
                // Enum.TryParse in the read class turns back into the value.
                RegistrySettings.Write(string.Format(WhenToInstallPath, RegistryHelper.ezUpdateKeyName), whenToInstall.ToString(), SettingScope.Machine, RegistryHelper.whenToInstallName);
            }
            catch (Exception ex)
            {
                Logger.Log(SensitiveString.Empty, LoggingLevel.Error);
                Logger.LogException(ex, true);
                throw;
            }
        }

        /// <inheritdoc />
        public void SetDaysToInstall(List<DayOfWeek> daysList)
        {
            var value = string.Empty;
            // A null or empty list is stored as every day of the week, so this method cannot
            // record an empty schedule.
            if (daysList == null || daysList.Count == 0)
            {
                // Set days to all days of week
                value = TimeHelper.StringFromDays(TimeHelper.AllDays());
            }
            else
            {
                // Set days as specified
                value = TimeHelper.StringFromDays(daysList);
            }

            try
            {
                Logger.Log($"EzUpdate: Setting when to install days to {value}.", LoggingLevel.Debug);
                // Unlike the other setters this path needs no formatting, because
                // WhenToInstallDaysPath already ends in InstallerService\DaysToInstall.
                RegistrySettings.Write(WhenToInstallDaysPath, value, SettingScope.Machine, RegistryHelper.daysList);
            }
            catch (Exception ex)
            {
                Logger.Log(SensitiveString.Empty, LoggingLevel.Error);
                Logger.LogException(ex, true);
                throw;
            }
        }
    }
}
