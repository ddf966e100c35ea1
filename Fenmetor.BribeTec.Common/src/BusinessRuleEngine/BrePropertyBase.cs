/*
 * Root of all rule-engine properties: an observable object holding the name, display name, type,
 * visibility and display order copied from a property dto. The constructor calls the virtual Init,
 * and each subclass extends Init by calling base.Init first and then reading its own rules and
 * values.
 */
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public abstract class BrePropertyBase<T> : ObservableObject, IBreProperty<T>
    {
        private string _name;
        private string _displayName;
        private string _type;
        private bool _isVisible;
        private int _displayOrder;

        protected BrePropertyBase(BrePropertyDto dto)
        {
            // Init is virtual and runs here, before any derived constructor body, so overrides can
            // use only the dto and not fields the derived constructor sets.
            Init(dto);
        }

        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public string DisplayName { get => _displayName; set => SetProperty(ref _displayName, value); }
        public string Type { get => _type; set => SetProperty(ref _type, value); }
        public bool IsVisible { get => _isVisible; set => SetProperty(ref _isVisible, value); }
        public int DisplayOrder { get => _displayOrder; set => SetProperty(ref _displayOrder, value); }

        protected virtual void Init(BrePropertyDto dto)
        {
            // A null dto leaves every property at its default value.
            if (dto == null) return;

            Name = dto.Name;
            DisplayName = dto.DisplayName;
            Type = dto.Type;
            IsVisible = dto.IsVisible;
            DisplayOrder = dto.DisplayOrder;
        }
    }
}
