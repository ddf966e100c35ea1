/*
 * A credit reason and the service category ids it applies to, with no JSON or SQLite attributes.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    public class CreditReasonDto
    {
        public string Id { get; set; }
        
        public string Description { get; set; }
        
        public IEnumerable<int> ServiceCategoryIds { get; set; }
    }
}
