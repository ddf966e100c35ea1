/*
 * Compares a value with ValueToCompare using Comparer<T>.Default and maps the sign of the result
 * onto the chosen Operation.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    /// <summary>
    /// Checks the value against ValueToCompare with the chosen Operation (value on the left). A
    /// missing value passes; use RequiredValidationRule to force one.
    /// </summary>
    public class CompareToValidationRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public ValidatableObject<T> Owner { get; set; }

        public Operation Operation { get; set; }

        public T ValueToCompare { get; set; }

        public bool Validate(T value)
        {
            if (value == null)
            {
                return true;
            }

            // Comparer<T>.Default throws when T implements neither IComparable<T> nor IComparable.
            // A null ValueToCompare sorts below any value, so MoreThan then passes.
            var comparison = Comparer<T>.Default.Compare(value, ValueToCompare);
            switch (Operation)
            {
                case Operation.LessThan:
                    return comparison < 0;
                case Operation.LessOrEqualThan:
                    return comparison <= 0;
                case Operation.EqualThan:
                    return comparison == 0;
                case Operation.MoreOrEqualThan:
                    return comparison >= 0;
                // Example: value 5 and ValueToCompare 3 give a positive comparison, so MoreThan
                // passes and LessThan fails.
                case Operation.MoreThan:
                    return comparison > 0;
                default:
                    // Any Operation not handled above passes only when the two values differ.
                    return comparison != 0;
            }
        }
    }
}
