using System;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    public class TimeValidationRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public ValidatableObject<T> Owner { get; set; }

        /// <summary>
        /// Null or empty text passes. Anything else must parse with TimeSpan.TryParse, so "01:30"
        /// passes and "abc" fails.
        /// </summary>
        public bool Validate(T value)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                return true;
            }

            var timeAsString = value.ToString();
            TimeSpan result;
            return TimeSpan.TryParse(timeAsString, out result);
        }
    }
}
