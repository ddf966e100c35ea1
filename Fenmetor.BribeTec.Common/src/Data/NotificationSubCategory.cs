/*
 * Notification subcategories, for leave and for daily status.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    public enum NotificationSubCategory
    {
        ApprovedLeave,
        IncomingLeave,
        SetDailyStatus
    }
}
