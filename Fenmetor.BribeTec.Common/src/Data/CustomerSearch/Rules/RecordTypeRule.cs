/*
 * Filters on an exact record type. Single quotes are doubled, and null becomes an empty literal.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class RecordTypeRule : IFilterRule
    {
        private readonly string _recordType;

        public RecordTypeRule(string recordType)
        {
            _recordType = recordType;
        }

        public string ProcessRule()
        {
            return Field.RecordType + " eq '" + _recordType?.Replace("'", "''") + "'";
        }
    }
}
