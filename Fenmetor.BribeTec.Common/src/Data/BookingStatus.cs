/*
 * Booking states with explicit codes in three ranges: 10000 to 10100 in steps of 10, 11000 for
 * FutureRenewal, and 12000 to 12090 in steps of 10. Unknown is 0, the value a default-initialised
 * field holds.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum BookingStatus
    {
        Unknown = 0,
        Confirmed = 10000,
        Cancelled = 10010,
        Provisional = 10020,
        CheckedIn = 10030,
        CheckedOut = 10040,
        Overdue = 10050,
        Quote = 10060,
        NoShow = 10070,
        RollbackCancelled = 10080,
        ProvisionalOnlineLock = 10090,
        OnlineLockCancelled = 10100,
        FutureRenewal = 11000,
        InProgress = 12000,
        Active = 12010,
        CancelScheduled = 12020,
        Current = 12030,
        IoToActive = 12040,
        ReadyForService = 12050,
        RenewalPeriod = 12060,
        ServicePending = 12070,
        Terminated = 12080,
        Upcoming = 12090
    }
}
