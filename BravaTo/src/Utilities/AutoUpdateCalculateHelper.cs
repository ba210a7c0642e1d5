/*
 * Picks the time the next update should start from the configured install option. It reads the
 * configuration and the current time afresh on every property read and hands the window arithmetic
 * to the time helper.
 */
namespace BravaTo.Utilities
{
    using System;

    using CalraNix.Common.EzUpdate;

    using Common.Utilities.Ioc;

    internal class AutoUpdateCalculateHelper : IAutoUpdateCalculateHelper
    {
        private readonly IEzUpdateConfigRead _updaterConfig;
        private readonly ITimeHelper _timeHelper;

        public AutoUpdateCalculateHelper()
        {
            this._updaterConfig = Container.Get<IEzUpdateConfigRead>();
            this._timeHelper = Container.Get<ITimeHelper>();
        }

        DateTime IAutoUpdateCalculateHelper.StartTimeForUpdate
        {
            get
            {
                switch (this._updaterConfig.WhenToInstall)
                {
                    case InstallationOptions.Anytime:
                        // Anytime ignores the window and starts one minute from now.
                        return this._timeHelper.Now.AddMinutes(1);

                    // Weekly limits the window to the configured days.
                    case InstallationOptions.Weekly:
                        return this._timeHelper.GetWeeklyTime(
                            this._timeHelper.Now,
                            this._updaterConfig.StartTime,
                            this._updaterConfig.EndTime,
                            this._updaterConfig.DaysToInstall);

                    // Undefined and any unknown value fall back to the daily window, which treats
                    // every day as allowed.
                    case InstallationOptions.Undefined:
                    default:
                        return this._timeHelper.GetDailyTime(
                            this._timeHelper.Now,
                            this._updaterConfig.StartTime,
                            this._updaterConfig.EndTime);
                }
            }
        }
    }
}
