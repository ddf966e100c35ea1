/*
 * Simple property, not a form field, whose nullable bool CurrentValue comes from the dto's
 * "current" value. Changes raise only property change notifications, not the changing and changed
 * events of field properties.
 */
namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreBoolProperty : BrePropertyBase<bool?>
    {
        private bool? _currentValue;

        public BreBoolProperty(BrePropertyDto dto) : base(dto)
        {
        }

        public bool? CurrentValue { get => _currentValue; set => SetProperty(ref _currentValue, value); }

        protected override void Init(BrePropertyDto dto)
        {
            base.Init(dto);
            if (dto == null) return;

            // A missing or unparsable "current" entry leaves CurrentValue null.
            if (dto.TryGetValue("current", out bool currentValue)) { CurrentValue = currentValue; }
        }
    }
}
