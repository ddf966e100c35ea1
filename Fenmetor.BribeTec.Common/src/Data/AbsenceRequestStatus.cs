/*
 * Absence request states; the values skip 1 and 5 to 8, which match no member.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum AbsenceRequestStatus
    {
        Draft = 0,
        InReview = 2,
        Cancelled = 3,
        Denied = 4,
        Completed = 9
    }
}
