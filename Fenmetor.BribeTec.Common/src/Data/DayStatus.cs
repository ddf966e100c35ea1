/*
 * Day states. Members up to ReturnFromLunch carry a Description string, some numeric and some
 * code-like; members from ClockedIn onward carry none. Values are implicit, from 0 to 19, so
 * inserting or reordering members changes their numbers.
 */
using System.ComponentModel;

namespace Fenmetor.BribeTec.Common.Data
{
    public enum DayStatus
    {
        [Description("0")]
        Undefined,
        [Description("1000")]
        AtWork,
        [Description("2000")]
        Leave,
        [Description("3000")]
        Sick,
        [Description("CA01-000004")]
        CanClockIn,
        [Description("CA01-000003")]
        CanClockOut,
        [Description("CA01-000006")]
        CanLunch,
        [Description("US01-000001")]
        UsaClockIn,
        [Description("US01-000002")]
        UsaClockOut,
        [Description("US01-000008")]
        UsaLunch,
        [Description("ReturnFromLunch")]
        ReturnFromLunch,
        ClockedIn,
        ClockedOut,
        ConfirmedClockIn,
        FinishedLunch,
        LunchStarted,
        OutOfOfficeIn,
        OutOfOfficeOut,
        UnidentifiedClockIn,
        UnidentifiedClockOut
    }
}
