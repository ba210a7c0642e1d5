/*
 * Bit flags for weekdays, so days can be combined; Monday | Friday is 1 + 16 = 17.
 */
using System;

namespace Common.Utilities.Models
{
    [Flags]
    public enum Days
    {
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64
    }
}
