/*
 * Time windows for filtering activity lists.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum ActivityFilterOptions
    {
        ThisWeek,
        LastWeek,
        Last14Days
    }
}
