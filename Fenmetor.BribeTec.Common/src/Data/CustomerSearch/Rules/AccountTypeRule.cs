/*
 * Matches documents where any entry in the account type id collection equals the given id, with
 * single quotes doubled.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class AccountTypeRule : IFilterRule
    {
        private readonly string _accountTypeId;

        public AccountTypeRule(string accountTypeId)
        {
            _accountTypeId = accountTypeId;
        }

        public string ProcessRule()
        {
            return Field.AccountTypeIds + "/any(t: t eq '" + _accountTypeId?.Replace("'", "''") + "')";
        }
    }
}
