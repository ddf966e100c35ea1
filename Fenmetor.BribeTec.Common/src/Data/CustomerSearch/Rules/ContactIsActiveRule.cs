/*
 * Lets non-Contact documents always pass, and applies the active flag only to Contact documents.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class ContactIsActiveRule : IFilterRule
    {
        private readonly bool _isActive;

        public ContactIsActiveRule(bool isActive)
        {
            _isActive = isActive;
        }

        public string ProcessRule()
        {
            // The boolean is lowercased because it is written as a literal, giving true or false.
            return "(" + Field.ContactIsActive + " eq " + _isActive.ToString().ToLowerInvariant() + 
                   " or " + Field.IndexDocumentType + " ne 'Contact')";
        }
    }
}
