/*
 * Text field property with optional minimum and maximum lengths read from the "minLength" and
 * "maxLength" rules. The string overload of ToValidatableProperty turns these lengths into a
 * single length rule.
 */
namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class BreStringFieldProperty : BreFieldPropertyBase<string>
    {
        private int? _minLength;
        private int? _maxLength;

        public BreStringFieldProperty(BrePropertyDto dto) : base(dto)
        {
        }

        public int? MinLength { get => _minLength; set => SetProperty(ref _minLength, value); }
        public int? MaxLength { get => _maxLength; set => SetProperty(ref _maxLength, value); }

        protected override void Init(BrePropertyDto dto)
        {
            base.Init(dto);
            if (dto == null) return;

            // Each length is parsed as an int, so a missing or unparsable rule leaves it null.
            if (dto.TryGetRule("minLength", out int minLength)) { MinLength = minLength; }
            if (dto.TryGetRule("maxLength", out int maxLength)) { MaxLength = maxLength; }
        }
    }
}
