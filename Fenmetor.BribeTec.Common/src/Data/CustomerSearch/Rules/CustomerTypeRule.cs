/*
 * Filters on the index document type, for example 'Contact', with single quotes doubled.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class CustomerTypeRule : IFilterRule
    {
        private readonly string _customerType;

        public CustomerTypeRule(string resultType)
        {
            _customerType = resultType;
        }

        public string ProcessRule()
        {
            return Field.IndexDocumentType + " eq '" + _customerType?.Replace("'", "''") + "'";
        }
    }
}
