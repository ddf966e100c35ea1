/*
 * Filters on an exact country code match; a code of O'X is written as 'O''X', and null gives eq
 * ''.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class AccountCountryCodeRule : IFilterRule
    {
        private readonly string _threeLetterIsoCode;

        public AccountCountryCodeRule(string threeLetterIsoCode)
        {
            _threeLetterIsoCode = threeLetterIsoCode;
        }

        public string ProcessRule()
        {
            return Field.AccountCountryISOCode + " eq '" + _threeLetterIsoCode?.Replace("'", "''") + "'";
        }
    }
}
