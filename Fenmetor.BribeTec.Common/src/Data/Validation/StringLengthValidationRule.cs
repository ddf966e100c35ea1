/*
 * Checks that a string's length lies within optional, inclusive bounds.
 */
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    public class StringLengthValidationRule : IValidationRule<string>
    {
        public string ValidationMessage { get; set; }

        public ValidatableObject<string> Owner { get; set; }

        public int? MinLength { get; set; }

        public int? MaxLength { get; set; }

        public bool Validate(string value)
        {
            // Null or empty passes, which leaves presence checks to a required rule. A null limit
            // is skipped. With MinLength 3, "ab" fails and "abc" passes.
            if (string.IsNullOrEmpty(value))
                return true;

            if (MinLength.HasValue && value.Length < MinLength.Value)
                return false;

            if (MaxLength.HasValue && value.Length > MaxLength.Value)
                return false;

            return true;
        }
    }
}
