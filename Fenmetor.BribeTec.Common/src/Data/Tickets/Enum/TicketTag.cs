/*
 * Lists ticket tags, from Centre (0) to NotifyMe (5). Centre is the default value.
 */
namespace Fenmetor.BribeTec.Common.Data.Tickets.Enum
{
    public enum TicketTag
    {
        Centre,
        Personal,
        Customer,
        Company,
        Dallas,
        NotifyMe
    }
}
