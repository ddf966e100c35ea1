using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    /// <summary>
    /// Checks that a collection holds at least MinCount items. A missing collection counts as empty.
    /// </summary>
    public class CollectionCountValidationRule<T> : IValidationRule<IEnumerable<T>>
    {
        public string ValidationMessage { get; set; }

        public ValidatableObject<IEnumerable<T>> Owner { get; set; }

        public int MinCount { get; set; }

        public bool Validate(IEnumerable<T> value)
        {
            return (value?.Count() ?? 0) >= MinCount;
        }
    }

    /// <summary>
    /// Checks an item about to join a collection: it must not already be in it.
    /// </summary>
    public class CollectionDistinctValidationRule<T> : IValidationRule<T, IEnumerable<T>>
    {
        public string ValidationMessage { get; set; }

        public ValidatableObject<T> Owner { get; set; }

        public bool Validate(T value)
        {
            return true;
        }

        public bool Validate(T value, IEnumerable<T> dependency)
        {
            return dependency == null || !dependency.Contains(value);
        }
    }

    /// <summary>
    /// Checks a text about to join a collection of texts: its length must lie between MinLength
    /// and MaxLength, both inclusive; a missing bound is not checked.
    /// </summary>
    public class CollectionStringLengthValidationRule : IValidationRule<string, IEnumerable<string>>
    {
        public string ValidationMessage { get; set; }

        public ValidatableObject<string> Owner { get; set; }

        public int? MinLength { get; set; }

        public int? MaxLength { get; set; }

        public bool Validate(string value)
        {
            var length = value?.Length ?? 0;
            return (!MinLength.HasValue || length >= MinLength.Value) && (!MaxLength.HasValue || length <= MaxLength.Value);
        }

        public bool Validate(string value, IEnumerable<string> dependency)
        {
            return Validate(value);
        }
    }
}
