/*
 * Filters on an exact contact id. Single quotes are doubled, and a null id gives eq ''.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class ContactIdRule : IFilterRule
    {
        private readonly string _contactId;

        public ContactIdRule(string contactId)
        {
            _contactId = contactId;
        }

        public string ProcessRule()
        {
            return Field.ContactId + " eq '" + _contactId?.Replace("'", "''") + "'";
        }
    }
}
