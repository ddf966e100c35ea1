namespace Fenmetor.BribeTec.Common.Data.Tickets.Enum
{
    /// <summary>
    /// CRM is zero and is the default source.
    /// </summary>
    public enum TicketSource
    {
        CRM = 0,
        Samanage,

        // The ticket views' name for the CRM (Dynamics) source.
        Dynamics = CRM
    }
}
