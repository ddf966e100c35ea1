using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    /// <summary>
    /// Checks that the value lies between Min and Max, both inclusive. A missing bound is not
    /// checked, and a missing value passes.
    /// </summary>
    public class BetweenValidationRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public ValidatableObject<T> Owner { get; set; }

        public T Min { get; set; }

        public T Max { get; set; }

        public bool Validate(T value)
        {
            if (value == null)
            {
                return true;
            }

            var comparer = Comparer<T>.Default;
            return (Min == null || comparer.Compare(value, Min) >= 0)
                && (Max == null || comparer.Compare(value, Max) <= 0);
        }
    }
}
