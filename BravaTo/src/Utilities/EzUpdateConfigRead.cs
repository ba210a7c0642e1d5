/*
 * Reads the update schedule from the machine registry under SubPath, going back to the registry on
 * every property access. Each value falls back to a default when it is missing, blank or
 * unparseable. The defaults are a start of 02:00 today, an end of 05:00 today, the option
 * Undefined, and all seven days.
 */
namespace BravaTo.Utilities
{
    using System;
    using System.Collections.Generic;

    using CalraNix.Common.EzUpdate;

    using Common.Utilities.Settings;

    internal class EzUpdateConfigRead : EzUpdateConfigInstallService, IEzUpdateConfigRead
    {
        public DateTime StartTime => this.GetStartTime();

        public DateTime EndTime => this.GetEndTime();

        InstallationOptions IEzUpdateConfigRead.WhenToInstall => this.GetWhenToInstall();

        List<DayOfWeek> IEzUpdateConfigRead.DaysToInstall => this.GetDaysToInstall();

        private DateTime GetStartTime()
        {
            string settingValue =
                this.RegistrySettings.Read($@"{SubPath}StartTime", SettingScope.Machine);

            if (string.IsNullOrWhiteSpace(settingValue))
            {
                // Default start is 02:00 on the current date of the time helper's clock.
                return this.TimeHelper.Now.Date.AddHours(2);
            }

            // A stored time-only value such as 02:30 AM, as EzUpdateConfigWrite writes it, parses
            // to that time on today's date.
            if (!DateTime.TryParse(settingValue, out DateTime startTime))
            {
                return this.TimeHelper.Now.Date.AddHours(2);
            }

            return startTime;
        }

        private DateTime GetEndTime()
        {
            string settingValue =
                this.RegistrySettings.Read($@"{SubPath}EndTime", SettingScope.Machine);

            if (string.IsNullOrWhiteSpace(settingValue))
            {
                return this.TimeHelper.Now.Date.AddHours(5);
            }

            // Parsed the same way as the start time; the default end is 05:00 today.
            if (!DateTime.TryParse(settingValue, out DateTime startTime))
            {
                return this.TimeHelper.Now.Date.AddHours(5);
            }

            return startTime;
        }

        private InstallationOptions GetWhenToInstall()
        {
            string settingValue =
                this.RegistrySettings.Read($@"{SubPath}WhenToInstall", SettingScope.Machine);

            if (string.IsNullOrWhiteSpace(settingValue))
            {
                return InstallationOptions.Undefined;
            }

            // Enum.TryParse is case-sensitive here, so weekly falls back to Undefined, while
            // numeric text also parses.
            if (!Enum.TryParse(settingValue, out InstallationOptions whenToInstall))
            {
                return InstallationOptions.Undefined;
            }

            return whenToInstall;
        }

        private List<DayOfWeek> GetDaysToInstall()
        {
            string settingValue =
                this.RegistrySettings.Read($@"{SubPath}DaysToInstall", SettingScope.Machine);

            if (string.IsNullOrWhiteSpace(settingValue))
            {
                return this.TimeHelper.AllDays();
            }

            List<DayOfWeek> daysToInstall = this.TimeHelper.DaysFromString(settingValue);
            // DaysFromString drops tokens that are not day names, so a value with none, such as
            // foo,bar, also yields all days.
            if (daysToInstall.Count <= 0)
            {
                return this.TimeHelper.AllDays();
            }

            return daysToInstall;
        }
    }
}
