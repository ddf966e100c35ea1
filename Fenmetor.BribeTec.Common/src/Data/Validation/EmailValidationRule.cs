using System.Text.RegularExpressions;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    /// <summary>
    /// Checks that the text is one e-mail address (local part, @, a dotted domain). Empty text
    /// passes; use RequiredValidationRule to force a value.
    /// </summary>
    public class EmailValidationRule<T> : IValidationRule<T>
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        /// <summary>
        /// ValidationMessage copies this when a rule is created, as RequiredValidationRule does.
        /// </summary>
        public static string DefaultMessage { get; set; } = string.Empty;

        public string ValidationMessage { get; set; } = DefaultMessage;

        public ValidatableObject<T> Owner { get; set; }

        public bool Validate(T value)
        {
            var text = value?.ToString();
            return string.IsNullOrWhiteSpace(text) || EmailRegex.IsMatch(text.Trim());
        }
    }
}
