/*
 * Shared naming, type, visibility and display-order members of rule engine properties.
 */
namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public interface IBreProperty<T>
    {
        string Name { get; set; }

        string DisplayName { get; set; }

        string Type { get; set; }

        bool IsVisible { get; set; }

        int DisplayOrder { get; set; }
    }
}
