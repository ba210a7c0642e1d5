/*
 * Declares date helpers: the next update time after a start time, DayOfWeek to Days, and the span
 * between two days.
 */
using System;
using Common.Utilities.Models;

namespace Common.Utilities.CommonInterfaces
{
    public interface IDateTimeUtilities
    {
        DateTime GetNextTimeForUpdate(DateTime startTime);
        Days GetDayFromDateTimeDayOfWeek(DayOfWeek dayOfWeek);
        int GetSpanBetweenDays(Days start, Days end);
       
    }
}
