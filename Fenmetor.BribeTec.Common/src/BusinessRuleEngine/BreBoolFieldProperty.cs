/*
 * Field property for a nullable bool that adds nothing to the base field behaviour.
 */
namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreBoolFieldProperty : BreFieldPropertyBase<bool?>
    {
        public BreBoolFieldProperty(BrePropertyDto dto) : base(dto)
        {
        }
    }
}
