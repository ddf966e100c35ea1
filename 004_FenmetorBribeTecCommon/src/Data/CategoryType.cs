namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Centre is 0 and Customer 1; Notifications is pinned to 3, so 2 is skipped and the later
    /// members follow from 4.
    /// </summary>
    public enum CategoryType
    {
        Centre,
        Customer,
        Notifications = 3,
        Personal,
        Calendar,
        Settings,
        Home,
        Help,
        Start
    }
}
