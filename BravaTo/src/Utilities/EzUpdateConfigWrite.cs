/*
 * Writes the update schedule to the machine registry as string values under SubPath, in the text
 * forms that EzUpdateConfigRead parses back. Each setter formats its value, logs it wrapped in
 * SensitiveString, and then writes it. On a write failure the setter logs a message and the
 * exception, then rethrows the original exception to the caller.
 */
namespace BravaTo.Utilities
{
    using System;
    using System.Collections.Generic;

    using CalraNix.Common.EzUpdate;

    using Common.Utilities.Ioc;
    using Common.Utilities.Logging;
    using Common.Utilities.Security.Data;
    using Common.Utilities.Settings;

    internal class EzUpdateConfigWrite : EzUpdateConfigInstallService, IEzUpdateConfigWrite
    {
        public void SetStartTime(DateTime value)
        {
            // The hh:mm tt format keeps only the time of day. For example, 14:30 on any date is
            // stored as 02:30 PM and read back as 14:30 on the day it is read.
            string settingValue = value.ToString(this.TimeHelper.TimeFormat);
            try
            {
                this.Logger.Log(new SensitiveString($"Writing config values to registry HKLM. StartTime: {settingValue}"));
                this.RegistrySettings.Write($@"{SubPath}StartTime", settingValue, SettingScope.Machine, "string");
            }
            catch (Exception ex)
            {
                this.Logger.Log(new SensitiveString("Unable to write OEU config to registry."), LoggingLevel.Message);
                this.Logger.LogException(ex, true);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        public void SetEndTime(DateTime value)
        {
            string settingValue = value.ToString(this.TimeHelper.TimeFormat);
            try
            {
                this.Logger.Log(new SensitiveString($"Writing config values to registry HKLM. EndTime: {settingValue}"));
                this.RegistrySettings.Write($@"{SubPath}EndTime", settingValue, SettingScope.Machine, "string");
            }
            catch (Exception ex)
            {
                this.Logger.Log(new SensitiveString("Unable to write OEU config to registry."), LoggingLevel.Message);
                this.Logger.LogException(ex, true);
                throw;
            }
        }

        public void SetWhenToInstall(InstallationOptions whenToInstall)
        {
            // The enum name, such as Weekly, is what GetWhenToInstall parses back.
            string value = whenToInstall.ToString();
            try
            {
                this.Logger.Log(new SensitiveString($"Writing config values to registry HKLM. WhenToInstall: {whenToInstall}"));
                this.RegistrySettings.Write($@"{SubPath}WhenToInstall", value, SettingScope.Machine, "string");
            }
            catch (Exception ex)
            {
                this.Logger.Log(new SensitiveString("Unable to write OEU config to registry."), LoggingLevel.Message);
                this.Logger.LogException(ex, true);
                throw;
            }
        }

        public void SetDaysToInstall(List<DayOfWeek> daysList)
        {
            // A null or empty list is stored as all seven days, matching the read side's default;
            // duplicates are kept as given.
            List<DayOfWeek> days = daysList == null || daysList.Count == 0
                                       ? this.TimeHelper.AllDays()
                                       : daysList;
            // For example, Monday and Friday become Monday,Friday.
            string settingValue = this.TimeHelper.StringFromDays(days);
            try
            {
                this.Logger.Log(new SensitiveString($"Writing config values to registry HKLM. DaysToInstall: {settingValue}"));
                this.RegistrySettings.Write($@"{SubPath}DaysToInstall", settingValue, SettingScope.Machine, "string");
            }
            catch (Exception ex)
            {
                this.Logger.Log(new SensitiveString("Unable to write OEU config to registry."), LoggingLevel.Message);
                this.Logger.LogException(ex, true);
                throw;
            }
        }
    }
}
