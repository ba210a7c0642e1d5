using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalraNix.Common.Annotations;

namespace CalraNix.Common.EzUpdate
{
    internal class TimeHelper : ITimeHelper
    {
        public string TimeFormat => "HH:mm:ss";

        public List<DayOfWeek> AllDays()
        {
            return new List<DayOfWeek>
            {
                DayOfWeek.Monday,
                DayOfWeek.Tuesday,
                DayOfWeek.Wednesday,
                DayOfWeek.Thursday,
                DayOfWeek.Friday,
                DayOfWeek.Saturday,
                DayOfWeek.Sunday
            };
        }

        public List<DayOfWeek> DaysFromString(string days)
        {
            var split = days.Split(',').Select(d => d.Trim()).ToList();
            var returnDays = new List<DayOfWeek>();
            foreach (var s in split)
                if (Enum.TryParse(s, out DayOfWeek day))
                    returnDays.Add(day);
            return returnDays;
        }

        public string StringFromDays(List<DayOfWeek> days)
        {
            var sb = new StringBuilder();
            foreach (var day in days)
            {
                sb.Append(day + ",");
            }
            return sb.ToString().TrimEnd(',');
        }

        public virtual DateTime Now => DateTime.Now;
        public DateTime Today => Now.Date;

        public DateTime GetDailyTime(DateTime now, DateTime startTime, DateTime endTime)
        {
            return GetWeeklyTime(now, startTime, endTime, this.AllDays());
        }

        /// <summary>
        /// This is what determines when to send an update to ANY client, based off rules.
        /// </summary>
        /// <param name="now">The "now" time.</param>
        /// <param name="startTime">Start time of when an install can occur.</param>
        /// <param name="endTime">End time of when an install can occur. When it is earlier than the start time,
        /// the window runs past midnight.</param>
        /// <param name="daysToInstall">The days an install is allowed on. For daily updates these are all seven
        /// days of the week [Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday].</param>
        public DateTime GetWeeklyTime(DateTime now, DateTime startTime, DateTime endTime,
            List<DayOfWeek> daysToInstall)
        {
            var inOneMinute = now.AddMinutes(1);

            // Update is in the next window.
            if (!daysToInstall.Contains(now.DayOfWeek))
            {
                var zeroedToday = now.Date;
                zeroedToday = zeroedToday.AddDays(GetNextDayCount(now.DayOfWeek, daysToInstall));

                var timeInstall = startTime.TimeOfDay;
                return zeroedToday.AddDays(timeInstall.TotalDays);
            }

            // Window runs past midnight
            if (startTime > endTime)
            {
                if (now >= startTime)
                    return inOneMinute;
                if (now <= endTime.Subtract(TimeSpan.FromMinutes(30)))
                    return inOneMinute;
                return startTime;
            }

            // Within bounds, today, within hours
            if (now >= startTime && now <= endTime)
                return inOneMinute;
            // Haven't reached the bounds yet, Within the same day.
            if (now < startTime)
            {
                var zeroedToday = now.Date;
                var timeInstall = startTime.TimeOfDay;

                return zeroedToday.AddDays(timeInstall.TotalDays);
            }

            // Past bounds, No more updates for today - ie: 5:30pm > 5pm
            if (now > endTime)
                return startTime.AddDays(GetNextDayCount(now.DayOfWeek, daysToInstall));

            return inOneMinute;
        }

        /// <returns>
        /// 1 = Tomorrow
        /// 2 = two days
        /// 7 = 1 Week from Now
        /// 1 when no days are available
        /// </returns>
        public int GetNextDayCount(DayOfWeek nowDayOfWeek, List<DayOfWeek> daysAvailable)
        {
            var x = 1;
            if (daysAvailable == null || daysAvailable.Count == 0)
                return x;

            var checkDays = nowDayOfWeek;
            x = 0;
            while (true)
            {
                x += 1;

                if (checkDays == DayOfWeek.Saturday)
                {
                    checkDays = DayOfWeek.Sunday;
                }
                else
                {
                    checkDays += 1;
                }

                // Found the next available day, we can quickly exit
                if (daysAvailable.Contains(checkDays))
                    break;

                if (x >= 10)
                    break;
            }
            return x;
        }
    }

    internal interface ITimeHelper
    {
        string TimeFormat { get; }
        List<DayOfWeek> DaysFromString(string days);
        List<DayOfWeek> AllDays();
        string StringFromDays(List<DayOfWeek> days);
        DateTime Now { get; }
        DateTime Today { get; }
        DateTime GetDailyTime(DateTime now, DateTime startTime, DateTime endTime);
        DateTime GetWeeklyTime(DateTime now, DateTime startTime, DateTime endTime,
            List<DayOfWeek> updaterConfigDaysToInstall);
        int GetNextDayCount(DayOfWeek nowDayOfWeek, List<DayOfWeek> daysAvailable);
    }    
}
