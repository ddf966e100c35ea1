using System.Globalization;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    /// <summary>
    /// Checks that the text is a whole number greater than 0, such as a booking reference. Empty
    /// text passes; use RequiredValidationRule to force a value.
    /// </summary>
    public class PositiveNumericValidationRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public ValidatableObject<T> Owner { get; set; }

        public bool Validate(T value)
        {
            var text = value?.ToString();
            if (string.IsNullOrWhiteSpace(text))
            {
                return true;
            }

            return long.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var number) && number > 0;
        }
    }
}
