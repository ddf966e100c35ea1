/*
 * Fails any value whose ToString() is null, empty or only whitespace. For example, "  " fails and
 * "a" passes.
 */
namespace Fenmetor.BribeTec.Common.Data.Validation
{
    public class RequiredValidationRule<T> : IValidationRule<T>
    {
        private static string _defaultMessage = string.Empty;
        public static string DefaultMessage
        {
            get
            {
                return _defaultMessage;
            }
            set
            {
                _defaultMessage = value;
            }
        }

        /// <summary>
        /// The message is captured from DefaultMessage at construction, so later changes to
        /// DefaultMessage leave existing rules unchanged.
        /// </summary>
        public string ValidationMessage { get; set; } = DefaultMessage;

        public ValidatableObject<T> Owner { get; set; }

        public bool Validate(T value)
        {
            return !string.IsNullOrWhiteSpace(value?.ToString());
        }
    }
}
