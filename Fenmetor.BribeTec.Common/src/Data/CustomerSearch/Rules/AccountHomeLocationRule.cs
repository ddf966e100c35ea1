/*
 * Filters on one home location number by exact match. Single quotes are doubled, and null gives an
 * empty string literal.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class AccountHomeLocationRule : IFilterRule
    {
        private readonly string _locationNumber;

        public AccountHomeLocationRule(string locationNumber)
        {
            _locationNumber = locationNumber;
        }

        public string ProcessRule()
        {
            return Field.AccountHomeLocationNumber + " eq '" + _locationNumber?.Replace("'", "''") + "'";
        }
    }
}
