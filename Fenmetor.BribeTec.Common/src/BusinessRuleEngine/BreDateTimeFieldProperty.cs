/*
 * Date-time field property with optional minimum and maximum bounds read from the dto's "minValue"
 * and "maxValue" rules.
 */
using System;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreDateTimeFieldProperty : BreFieldPropertyBase<DateTime?>
    {
        private DateTime? _minValue;
        private DateTime? _maxValue;

        public BreDateTimeFieldProperty(BrePropertyDto dto) : base(dto)
        {
        }

        public DateTime? MinValue { get => _minValue; set => SetProperty(ref _minValue, value); }
        public DateTime? MaxValue { get => _maxValue; set => SetProperty(ref _maxValue, value); }

        protected override void Init(BrePropertyDto dto)
        {
            base.Init(dto);
            if (dto == null) return;

            // A rule that is absent or fails to parse leaves the bound null, and
            // ToValidatableProperty then adds no check for it.
            if (dto.TryGetRule("minValue", out DateTime? minValue)) { MinValue = minValue; }
            if (dto.TryGetRule("maxValue", out DateTime? maxValue)) { MaxValue = maxValue; }
        }
    }
}
