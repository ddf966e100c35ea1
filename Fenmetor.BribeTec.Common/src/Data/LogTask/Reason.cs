/*
 * Wraps a reason name copied from a business rule engine relationship DTO; a null source yields
 * null rather than an empty reason.
 */
using Fenmetor.BribeTec.Common.BusinessRuleEngine;

namespace Fenmetor.BribeTec.Common.Data.LogTask
{
    public class Reason
    {
        public string Name { get; set; }

        public static Reason FromDto(BreRelationshipDto source)
        {
            if (source == null)
                return null;
            
            var reason = new Reason { Name = source.Name };

            return reason;
        }
    }
}
