/*
 * Adds required and editable flags, plus typed default and current values, to IBreProperty<T>.
 */
namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public interface IBreFieldProperty<T> : IBreProperty<T>
    {
        bool IsRequired { get; set; }

        bool IsEditable { get; set; }

        T DefaultValue { get; set; }

        T CurrentValue { get; set; }
    }
}
