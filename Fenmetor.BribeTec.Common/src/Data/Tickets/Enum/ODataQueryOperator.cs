/*
 * Holds the two comparison operators for OData queries. Equals (0) is the default value.
 */
namespace Fenmetor.BribeTec.Common.Data.Tickets.Enum
{
    public enum ODataQueryOperator
    {
       Equals,         
       NotEquals        
    }
}
