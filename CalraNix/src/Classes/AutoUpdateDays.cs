/*
 * Holds one weekday name and whether it is selected.
 */
using System;

namespace CalraNix.Classes
{
    public class AutoUpdateDays
    {
        public string DayOfWeek { get; set; }
        public bool IsSelected { get; set; }
    }
}
