/*
 * Filters on an exact account id. Single quotes are doubled so the value stays one string literal,
 * and null becomes ''.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class AccountIdRule : IFilterRule
    {
        private readonly string _accountId;

        public AccountIdRule(string accountId)
        {
            _accountId = accountId;
        }

        public string ProcessRule()
        {
            return Field.AccountId + " eq '" + _accountId?.Replace("'", "''") + "'";
        }
    }
}
