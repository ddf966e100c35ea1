/*
 * A TimeSpan field property that adds optional minimum and maximum bounds to
 * BreFieldPropertyBase<TimeSpan?>. Init runs the base initialization first, then asks the DTO for
 * its "minValue" and "maxValue" rules. A bound for which TryGetRule returns false stays null, and
 * a null DTO leaves both bounds unset. Both setters go through SetProperty.
 */
using System;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreTimeFieldProperty : BreFieldPropertyBase<TimeSpan?>
    {
        private TimeSpan? _minValue;
        private TimeSpan? _maxValue;

        public BreTimeFieldProperty(BrePropertyDto dto) : base(dto)
        {
        }

        public TimeSpan? MinValue
        {
            get => _minValue;
            set => SetProperty(ref _minValue, value);
        }

        public TimeSpan? MaxValue
        {
            get => _maxValue;
            set => SetProperty(ref _maxValue, value);
        }

        protected override void Init(BrePropertyDto dto)
        {
            base.Init(dto);

            if (dto == null)
            {
                return;
            }

            if (dto.TryGetRule("minValue", out TimeSpan minValue))
            {
                MinValue = minValue;
            }

            if (dto.TryGetRule("maxValue", out TimeSpan maxValue))
            {
                MaxValue = maxValue;
            }
        }
    }
}
