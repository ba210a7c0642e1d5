/*
 * Holds the EzUpdate install schedule in machine settings. An abstract base resolves the settings
 * store and time helper from the IoC container and defines the key paths. The read class turns the
 * stored strings back into typed values. Each getter reads one setting and falls back to a default
 * when the setting is blank or does not parse, so a caller gets a start, end, mode and day list
 * even when nothing usable is stored.
 */
using System;
using System.Collections.Generic;
using Common.Utilities.Ioc;
using Common.Utilities.Logging;
using Common.Utilities.Settings;


namespace CalraNix.Common.EzUpdate
{
	internal abstract class EzUpdateConfig
	{
		protected const string SubPath = "SOFTWARE\\TelriLin\\Updater\\InstallerService\\";
		/// <summary>
		/// The {0} placeholder takes the key name: formatted with RegistryHelper.ezUpdateKeyName it
		/// gives SOFTWARE\TelriLin\Updater\InstallerService\StartTime, under the same key SubPath
		/// points at.
		/// </summary>
		protected const string StartTimeRegistryPath = "SOFTWARE\\TelriLin\\Updater\\{0}\\" + RegistryHelper.startTimeName;
		protected const string EndTimeRegistryPath = "SOFTWARE\\TelriLin\\Updater\\{0}\\" + RegistryHelper.endTimeName;
		protected const string WhenToInstallPath = "SOFTWARE\\TelriLin\\Updater\\{0}\\" + RegistryHelper.whenToInstallName;
		protected const string WhenToInstallDaysPath = SubPath + RegistryHelper.daysList;

		protected readonly ISettings RegistrySettings;
		protected readonly ITimeHelper TimeHelper;
		protected ILogger Logger;
		protected EzUpdateConfig()
		{
			RegistrySettings = Container.Get<ISettings>("");
			TimeHelper = Container.Get<ITimeHelper>();
		}
	}

	internal class EzUpdateConfigRead : EzUpdateConfigTrayApp, IEzUpdateConfigRead
	{
		public DateTime StartTime
		{
			get
			{
				string timeNow = RegistrySettings.Read(string.Format("", ""));
				if (!string.IsNullOrWhiteSpace(timeNow) && DateTime.TryParse(timeNow, out var now))
					return now;

				// With no parseable value the window starts at 02:00 of the current day, as
				// TimeHelper.Now gives it.
				return TimeHelper.Now.Date.AddHours(2);
			}
		}
		public DateTime EndTime
		{
			get
			{
				string timeNow = RegistrySettings.Read(string.Format("", ""));
				if (!string.IsNullOrWhiteSpace(timeNow) && DateTime.TryParse(timeNow, out var now))
					return now;

				// The default end is 05:00 of the current day, so the default window runs from
				// 02:00 to 05:00.
				return TimeHelper.Now.Date.AddHours(5);
			}
		}
		InstallationOptions IEzUpdateConfigRead.WhenToInstall
		{
			get
			{
				string whenToInstall = RegistrySettings.Read(string.Format("", ""));
				if (!string.IsNullOrWhiteSpace(whenToInstall) && Enum.TryParse<InstallationOptions>(whenToInstall, out var installationOptions))
					return installationOptions;

				// A blank value, or one that is not an InstallationOptions name, gives Undefined.
				return InstallationOptions.Undefined;
			}
		}

		List<DayOfWeek> IEzUpdateConfigRead.DaysToInstall
		{
			get
			{
				string daysToInstall = RegistrySettings.Read(string.Format("", ""));
				if (string.IsNullOrWhiteSpace(daysToInstall))
					return TimeHelper.AllDays();

				List<DayOfWeek> list = TimeHelper.DaysFromString(daysToInstall);
				if (list.Count > 0)
					return list;

				return TimeHelper.AllDays();
			}
		}
	}
}
