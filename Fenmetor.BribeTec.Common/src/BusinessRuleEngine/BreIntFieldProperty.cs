/*
 * Integer field property with optional minimum and maximum bounds taken from the "minValue" and
 * "maxValue" rules.
 */
namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreIntFieldProperty : BreFieldPropertyBase<int?>
    {
        private int? _minValue;
        private int? _maxValue;

        public BreIntFieldProperty(BrePropertyDto dto) : base(dto)
        {
        }

        public int? MinValue { get => _minValue; set => SetProperty(ref _minValue, value); }
        public int? MaxValue { get => _maxValue; set => SetProperty(ref _maxValue, value); }

        protected override void Init(BrePropertyDto dto)
        {
            base.Init(dto);
            if (dto == null) return;

            // Each bound is parsed as an int and only then widened, so an absent or unparsable
            // rule leaves it null rather than zero.
            if (dto.TryGetRule("minValue", out int minValue)) { MinValue = minValue; }
            if (dto.TryGetRule("maxValue", out int maxValue)) { MaxValue = maxValue; }
        }
    }
}
