namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// Service ids of e-mail types; Personal is the type written for a primary address.
    /// </summary>
    public enum EmailType
    {
        Personal = 1000
    }
}
