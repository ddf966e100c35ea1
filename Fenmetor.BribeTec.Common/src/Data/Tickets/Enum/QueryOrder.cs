/*
 * Gives the sort direction of a query. Ascending (0) is the default value.
 */
namespace Fenmetor.BribeTec.Common.Data.Tickets.Enum
{
    public enum QueryOrder
    {
        Ascending,
        Descending
    }
}
