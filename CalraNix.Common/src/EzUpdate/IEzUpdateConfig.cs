/*
 * Splits the install-schedule configuration into a read interface and a write interface. Each
 * covers a start time, an end time, an InstallationOptions mode and the list of allowed days, and
 * each read property has a matching setter.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using CalraNix.Common.Implementations.PhoneHomeSystems;

namespace CalraNix.Common.EzUpdate
{
    internal enum InstallationOptions
    {
        Anytime = 0,
        Daily = 1,
        Weekly = 2,
        /// <summary>
        /// Undefined is the last member, after the three real scheduling modes.
        /// </summary>
        Undefined = 3
    }

    internal interface IEzUpdateConfigRead
    {
        DateTime StartTime { get; }
        DateTime EndTime { get; }
        InstallationOptions WhenToInstall { get; }
        List<DayOfWeek> DaysToInstall { get; }
    }

    internal interface IEzUpdateConfigWrite {
        void SetStartTime(DateTime startTime);
        void SetEndTime(DateTime endTime);
        void SetWhenToInstall(InstallationOptions installationOptions);
        void SetDaysToInstall(List<DayOfWeek> daysList);
    }
}
