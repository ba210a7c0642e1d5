/*
 * Computes when an install should start from an install window and the days it may run, and
 * provides the text forms used to store times and days. GetDailyTime is GetWeeklyTime with every
 * day allowed. GetWeeklyTime returns one minute from now when now falls inside the window, and
 * otherwise the next window start. It uses GetNextDayCount to find how many days ahead the next
 * allowed day is.
 */
namespace BravaTo.Utilities
{
    using System;

    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using CalraNix.Common.EzUpdate;

    internal class TimeHelper : ITimeHelper
    {
        /// <summary>
        /// 12-hour clock with AM/PM and two-digit hours and minutes.
        /// </summary>
        public string TimeFormat => "hh:mm tt";

        /// <summary>
        /// Monday comes first, and each call builds a new list, so callers may change it.
        /// </summary>
        public List<DayOfWeek> AllDays()
        {
            return new List<DayOfWeek> {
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
            // Example: " Monday, foo ,Friday" gives Monday and Friday, and foo is skipped.
            // Matching is case-sensitive, and numeric tokens such as 1 parse as day values.
            List<string> textDays = days.Split(',').Select(d => d.Trim()).ToList();
            List<DayOfWeek> daysToInstall = new List<DayOfWeek>();
            foreach (string t in textDays)
            {
                if (Enum.TryParse(t, out DayOfWeek day))
                {
                    daysToInstall.Add(day);
                }
            }

            return daysToInstall;
        }

        public string StringFromDays(List<DayOfWeek> days)
        {
            StringBuilder plainDays = new StringBuilder();
            foreach (DayOfWeek day in days)
            {
                plainDays.Append($"{day},");
            }

            // TrimEnd drops the trailing comma; an empty list gives an empty string.
            return plainDays.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Virtual so a subclass can supply a different clock; Today follows it.
        /// </summary>
        public virtual DateTime Now => DateTime.Now;

        public DateTime Today => this.Now.Date;

        public DateTime GetDailyTime(DateTime now, DateTime startTime, DateTime endTime)
        {
            return this.GetWeeklyTime(now, startTime, endTime, this.AllDays());
        }

        public DateTime GetWeeklyTime(
            DateTime now,
            DateTime startTime,
            DateTime endTime,
            List<DayOfWeek> daysToInstall)
        {
            // One minute ahead of now is returned whenever the install may start immediately.
            DateTime beginTime = now.AddMinutes(1);

            if (daysToInstall.Contains(now.DayOfWeek))
            {
                // A start later than the end means the window crosses midnight, for example 22:00
                // to 04:00.
                if (startTime > endTime)
                {
                    if (now >= startTime)
                    {
                        return beginTime;
                    }

                    // The install starts now if at least 30 minutes remain before the end. At
                    // 03:40 with an end of 04:00 the cutoff is 03:30, so the 22:00 start is
                    // returned instead.
                    if (now <= endTime.Subtract(TimeSpan.FromMinutes(30)))
                    {
                        return beginTime;
                    }

                    return startTime;
                }

                // Inside a same-day window, 03:00 in a 02:00 to 05:00 window gives 03:01.
                if (startTime <= now && now <= endTime)
                {
                    return beginTime;
                }

                if (now < startTime)
                {
                    // Before the window, the result is today's date plus the start's time of day,
                    // so 01:00 with a 02:00 start gives 02:00 today.
                    return now.Date.AddDays(startTime.TimeOfDay.TotalDays);
                }

                if (now > endTime)
                {
                    // After the window, the start moves forward to the next allowed day. Monday
                    // 06:00 with Monday and Wednesday allowed gives a count of 2, so a Monday
                    // 02:00 start becomes Wednesday 02:00. The count is added to startTime's own
                    // date, not to now's date.
                    return startTime.AddDays(this.GetNextDayCount(now.DayOfWeek, daysToInstall));
                }
            }
            else
            {
                // When today is not allowed, the result jumps to the next allowed day at the
                // start's time of day. Tuesday with Monday and Wednesday allowed gives Wednesday
                // at the start time.
                return now.Date.AddDays(this.GetNextDayCount(now.DayOfWeek, daysToInstall))
                          .AddDays(startTime.TimeOfDay.TotalDays);
            }

            return beginTime;
        }

        public int GetNextDayCount(DayOfWeek nowDayOfWeek, List<DayOfWeek> daysAvailable)
        {
            // A null or empty list counts as one day ahead.
            int days = 1;
            if (daysAvailable == null || daysAvailable.Count == 0)
            {
                return days;
            }

            DayOfWeek nextDay = nowDayOfWeek;
            days = 0;

            // Steps forward at least one day, wrapping Saturday to Sunday, until an allowed day is
            // found, so a list holding only today returns 7. Friday with only Monday gives
            // Saturday 1, Sunday 2, Monday 3. The loop stops at 10 if no step reaches an allowed
            // day.
            do
            {
                days++;
                if (nextDay == DayOfWeek.Saturday)
                {
                    nextDay = DayOfWeek.Sunday;
                }
                else
                {
                    nextDay++;
                }

            } while (!daysAvailable.Contains(nextDay) && days < 10);


            return days;
        }
    }
}
