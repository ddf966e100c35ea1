using System.Text.RegularExpressions;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    /// <summary>
    /// Matches the value's text against a pattern, ignoring case.
    /// </summary>
    public class RegExValidationRule<T> : IValidationRule<T>
    {
        private readonly string _regularExpresion = string.Empty;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RegExValidationRule{T}"/> class.
        /// </summary>
        public RegExValidationRule(string regularExpression)
        {
            _regularExpresion = regularExpression;
        }
        #endregion

        #region  Properties

        /// <summary>
        /// Gets or sets the validation message.
        /// </summary>
        /// <value>The validation message.</value>
        public string ValidationMessage { get; set; }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>The owner.</value>
        public ValidatableObject<T> Owner { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>A value indicating whether this <see cref="IValidationRule{T}"/> is valid.</returns>
        public bool Validate(T value)
        {
            // Null or empty text passes, so pair this rule with RequiredValidationRule when a
            // value must be entered.
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                return true;
            }

            // The whole pattern is tested with IsMatch, so it must carry its own anchors if the
            // entire text has to match.
            return Regex.IsMatch(value.ToString(), _regularExpresion, RegexOptions.IgnoreCase);
        }
        #endregion
    }
}
