/*
 * Matches accounts whose external references include the company reference built from the filter
 * text, with single quotes doubled.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class AccountNumberRule : IFilterRule
    {
        private readonly string _filter;

        public AccountNumberRule(string filter)
        {
            _filter = filter;
        }

        public string ProcessRule()
        {
            return $"({Field.AccountExternalReferences}/any(t: t eq 'Titan/Company/CompanyID={_filter?.Replace("'", "''")}'))";
        }
    }
}
