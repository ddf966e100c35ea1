/*
 * Builds a filter matching Contact documents whose external references include any of the given
 * ids. The ids "1" and "2" become 'Titan/Contact/ContactID=1,Titan/Contact/ContactID=2' inside
 * search.in, with single quotes doubled.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.CustomerSearch
{
    public class MultipleContactsByTitanIdRule : IFilterRule
    {
        private readonly IEnumerable<string> _contactIds;

        public MultipleContactsByTitanIdRule(params string[] contactIds)
        {
            _contactIds = contactIds;
        }

        public string ProcessRule()
        {
            string multipleContactIdFilter = string.Join(",", _contactIds.Select(id => $"Titan/Contact/ContactID={id?.Replace("'", "''")}"));
            return Field.IndexDocumentType + " eq 'Contact' " + "and ContactExternalReferences/any(x: search.in(x, '" + multipleContactIdFilter + "'))";
        }
    }
}
