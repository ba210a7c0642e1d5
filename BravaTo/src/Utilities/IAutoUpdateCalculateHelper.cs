namespace BravaTo.Utilities
{
    using System;

    /// <summary>
    /// The time the next install may start, from the stored schedule.
    /// </summary>
    internal interface IAutoUpdateCalculateHelper
    {
        DateTime StartTimeForUpdate { get; }
    }
}
