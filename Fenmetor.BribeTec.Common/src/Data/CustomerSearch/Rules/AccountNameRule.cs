/*
 * Filters on an exact account name; an input of O'Neil becomes 'O''Neil', keeping the string
 * literal closed.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class AccountNameRule : IFilterRule
    {
        private readonly string _accountName;

        public AccountNameRule(string accountName)
        {
            _accountName = accountName;
        }

        public string ProcessRule()
        {
            return Field.AccountName + " eq '" + _accountName?.Replace("'", "''") + "'";
        }
    }
}
