/*
 * Declares two dialog contracts that return CrossPlatformDialogResults: a plain EMV card prompt,
 * and a postpone-update prompt whose read-only properties expose the update type, which scheduling
 * option was checked, and a scheduled date and time.
 */
using Common.Data;
using Common.Data.Utilities.DeviceUpdateRequest;
using System;

namespace VelraLio.XpressLink2.UI.Interfaces
{

    internal interface IEmvCardPrompt
    {
        CrossPlatformDialogResults ShowDialog();
    }
    internal interface IPostponeUpdatePrompt
    {
        UpdateType Type { get; }
        bool UpdateAfterTransChecked { get; }
        bool UpdateOnDateChecked { get; }
        bool UpdateManuallyChecked { get; }
        DateTime UpdateScheduleDateTime { get; }
        CrossPlatformDialogResults ShowDialog();
    }
}
