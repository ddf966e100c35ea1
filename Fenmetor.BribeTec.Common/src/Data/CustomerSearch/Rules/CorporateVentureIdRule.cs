/*
 * Matches home location references holding the venture id. Because the value is an int, it needs
 * no quote escaping.
 */
namespace Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules
{
    public class CorporateVentureIdRule : IFilterRule
    {
        private readonly int _corpVentureId;

        public CorporateVentureIdRule(int corpVentureId)
        {
            _corpVentureId = corpVentureId;
        }

        public string ProcessRule()
        {
            return $"{Field.AccountHomeLocationExternalReferences}/any(t: t eq 'Titan/Centre/CorporateVentureId={_corpVentureId}')";
        }
    }
}
