/*
 * A nullable decimal property whose CurrentValue is filled in Init from the DTO's "current" value.
 * Init runs the base initialization first. If the DTO is null, or TryGetValue finds no decimal,
 * CurrentValue stays null. The setter goes through SetProperty.
 */
namespace Fenmetor.BribeTec.Common.BusinessRuleEngine.PropertyDefinition
{
    public class BreDecimalProperty : BrePropertyBase<decimal?>
    {
        private decimal? _currentValue;

        public BreDecimalProperty(BrePropertyDto dto)
            : base(dto)
        {
        }

        public decimal? CurrentValue
        {
            get => _currentValue;
            set => SetProperty(ref _currentValue, value);
        }

        protected override void Init(BrePropertyDto dto)
        {
            base.Init(dto);

            if (dto == null)
            {
                return;
            }

            if (dto.TryGetValue("current", out decimal currentValue))
            {
                CurrentValue = currentValue;
            }
        }
    }
}
