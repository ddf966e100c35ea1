/*
 * Wraps the raw list string in search.in against the home location field, doubling single quotes
 * but otherwise passing the list as given.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class AccountHomeLocationNumbersRule : IFilterRule
    {
        private readonly string _locationNumbers;

        public AccountHomeLocationNumbersRule(string locationNumbers)
        {
            _locationNumbers = locationNumbers;
        }

        public string ProcessRule()
        {
            return $"(search.in({Field.AccountHomeLocationNumber},'{_locationNumbers?.Replace("'", "''")}'))";
        }
    }
}
