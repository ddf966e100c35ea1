namespace Fenmetor.BribeTec.Common.Data.Tickets.Enum
{
    /// <summary>
    /// Which non-commercial tickets an operations search keeps: queries, or tickets tagged
    /// NotifyMe.
    /// </summary>
    public enum NonCommercialFilterOption
    {
        Queries,
        Notifications
    }
}
