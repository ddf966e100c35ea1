/*
 * Matches main-record Contact documents whose ContactId is in the list. The ids are joined with
 * commas, and ',' is passed to search.in as the delimiter.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class MultipleContactsByContactIdRule : IFilterRule
    {
        private readonly IEnumerable<string> _contactIds;

        public MultipleContactsByContactIdRule(params string[] contactIds)
        {
            _contactIds = contactIds;
        }

        public string ProcessRule()
        {
            return Field.IndexDocumentType + " eq 'Contact' and RecordType eq 'Main' and search.in(ContactId, '" + string.Join(",", _contactIds.Select(id => id?.Replace("'", "''"))) + "', ',')";
        }
    }
}
