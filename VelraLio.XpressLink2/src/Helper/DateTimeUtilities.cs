using System;
using Common.Utilities.CommonInterfaces;
using Common.Utilities.Models;

namespace VelraLio.XpressLink2.Helper
{
    /// <summary>
    /// Works out when a scheduled device update runs. The update window holds only a time of day,
    /// so the next run is that time today, or tomorrow once it has passed.
    /// </summary>
    internal class DateTimeUtilities : IDateTimeUtilities
    {
        public DateTime GetNextTimeForUpdate(DateTime startTime)
        {
            var now = DateTime.Now;
            var next = now.Date.Add(startTime.TimeOfDay);
            return next > now ? next : next.AddDays(1);
        }

        public Days GetDayFromDateTimeDayOfWeek(DayOfWeek dayOfWeek)
        {
            // Days is a flag set starting at Monday = 1; DayOfWeek starts at Sunday = 0.
            return (Days)(1 << (((int)dayOfWeek + 6) % 7));
        }

        public int GetSpanBetweenDays(Days start, Days end)
        {
            return (DayIndex(end) - DayIndex(start) + 7) % 7;
        }

        private static int DayIndex(Days day)
        {
            var index = 0;
            while (((int)day >> index) > 1)
            {
                index++;
            }
            return index;
        }
    }
}
