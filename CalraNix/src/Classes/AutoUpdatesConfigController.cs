/*
 * Bridges string-typed settings to a typed auto-update configuration store whose helpers come from
 * the IoC container. The constructor resolves the read, write and time helpers and at once loads
 * the current values into the four string properties through ReadDataFromRegistry. Callers edit
 * those strings and call SaveDataToRegistry, which parses them, substitutes defaults for anything
 * unparsable and writes each value back.
 */
using System;
using Common.Utilities.Ioc;
using CalraNix.Common.EzUpdate;

namespace CalraNix.Classes
{
    internal class AutoUpdatesConfigController : IAutoUpdatesConfigController
    {
        private readonly IEzUpdateConfigWrite _autoUpdatesConfigWriteHelper;
        private readonly IEzUpdateConfigRead _autoUpdatesConfigReadHelper;
        private readonly ITimeHelper _timeHelper;

        public AutoUpdatesConfigController()
        {
            _autoUpdatesConfigWriteHelper = Container.Get<IEzUpdateConfigWrite>();
            _autoUpdatesConfigReadHelper = Container.Get<IEzUpdateConfigRead>();
            _timeHelper = Container.Get<ITimeHelper>();
            ReadDataFromRegistry();
        }

        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string DaysToInstall { get; set; }
        public string WhenToInstall { get; set; }

        public bool SaveDataToRegistry()
        {
            try
            {
                // A missing or unparsable start time falls back to today plus 2 hours, i.e. 02:00;
                // a time-only string such as "2:00 AM" parses to that time on today's date.
                if (string.IsNullOrWhiteSpace(StartTime) || !DateTime.TryParse(StartTime, out var startTime))
                {
                    startTime = _timeHelper.Today.AddHours(2);
                }
                // Same fallback for the end time, giving 05:00 today.
                if (string.IsNullOrWhiteSpace(EndTime) || !DateTime.TryParse(EndTime, out var endTime))
                {
                    endTime = _timeHelper.Today.AddHours(5);
                }
                // Null, empty or unknown names fail TryParse and select Daily.
                if (!Enum.TryParse(WhenToInstall, out InstallationOptions installationOption))
                    installationOption = InstallationOptions.Daily;


                // Writes run in this order; if one throws, the ones before it are already stored
                // even though false is returned.
                _autoUpdatesConfigWriteHelper.SetWhenToInstall(installationOption);
                _autoUpdatesConfigWriteHelper.SetDaysToInstall(_timeHelper.DaysFromString(DaysToInstall));
                _autoUpdatesConfigWriteHelper.SetStartTime(startTime);
                _autoUpdatesConfigWriteHelper.SetEndTime(endTime);

                return true;
            }
            catch
            {

                return false;
            }


        }

        public void ReadDataFromRegistry()
        {
            // DateTime.MinValue is treated as not set, leaving the property unchanged (null on the
            // first load), so a later save applies the default time.
            if (_autoUpdatesConfigReadHelper.StartTime != DateTime.MinValue)
            {
                StartTime = _autoUpdatesConfigReadHelper.StartTime.ToShortTimeString();
            }

            if (_autoUpdatesConfigReadHelper.EndTime != DateTime.MinValue)
            {
                EndTime = _autoUpdatesConfigReadHelper.EndTime.ToShortTimeString();
            }

            WhenToInstall = _autoUpdatesConfigReadHelper.WhenToInstall.ToString();
            DaysToInstall = _timeHelper.StringFromDays(_autoUpdatesConfigReadHelper.DaysToInstall);
        }
    }
}
