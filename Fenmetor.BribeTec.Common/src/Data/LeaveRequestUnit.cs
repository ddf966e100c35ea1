/*
 * Unit for a leave request: hours (0) or days (1).
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum LeaveRequestUnit
    {
        Hours = 0,
        Days = 1
    }
}
