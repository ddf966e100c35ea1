namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Service ids of phone types; 3000 is the mobile entry (see Contact.MobilePhone).
    /// </summary>
    public enum PhoneType
    {
        Mobile = 3000
    }
}
