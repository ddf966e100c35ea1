/*
 * Defines a validation rule for values of type T. Validate returns whether the value passes,
 * ValidationMessage holds the text to show when it fails, and Owner points back to the
 * ValidatableObject<T> the rule belongs to.
 */
namespace Fenmetor.BribeTec.Common.Data.Validation
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }
        ValidatableObject<T> Owner { get; set; }
        bool Validate(T value);
    }
}
