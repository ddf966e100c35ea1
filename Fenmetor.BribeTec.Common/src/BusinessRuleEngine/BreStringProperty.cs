/*
 * Simple string property, not a form field, whose CurrentValue comes from the dto's "current"
 * value. Changes raise only property change notifications, without the changing and changed events
 * that field properties have.
 */
namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreStringProperty : BrePropertyBase<string>
    {
        private string _currentValue;

        public BreStringProperty(BrePropertyDto dto) : base(dto)
        {
        }

        public string CurrentValue { get => _currentValue; set => SetProperty(ref _currentValue, value); }

        protected override void Init(BrePropertyDto dto)
        {
            base.Init(dto);
            if (dto == null) return;

            if (dto.TryGetValue("current", out string currentValue)) {CurrentValue = currentValue;}
        }
    }
}
