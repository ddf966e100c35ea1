/*
 * Chooses which kind of customer a search filters on. ContactAndAccount is 0, so an unset option
 * searches both.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch
{
    public enum CustomerTypeFilterOption
    {
        ContactAndAccount,
        Contact,
        Account,
        AccountNumber
    }
}
