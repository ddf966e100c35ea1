/*
 * Decimal field property with optional minimum and maximum bounds read from the dto's "minValue"
 * and "maxValue" rules.
 */
namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreDecimalFieldProperty : BreFieldPropertyBase<decimal?>
    {
        private decimal? _minValue;
        private decimal? _maxValue;

        public BreDecimalFieldProperty(BrePropertyDto dto) : base(dto)
        {
        }

        public decimal? MinValue { get => _minValue; set => SetProperty(ref _minValue, value); }
        public decimal? MaxValue { get => _maxValue; set => SetProperty(ref _maxValue, value); }

        protected override void Init(BrePropertyDto dto)
        {
            base.Init(dto);
            if (dto == null) return;

            // A bound stays null when its rule is missing, and ToValidatableProperty adds a
            // comparison only for bounds that are set.
            if (dto.TryGetRule("minValue", out decimal? minValue)) { MinValue = minValue; }
            if (dto.TryGetRule("maxValue", out decimal? maxValue)) { MaxValue = maxValue; }
        }
    }
}
