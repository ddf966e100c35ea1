namespace Fenmetor.BribeTec.Common.Data.Validation
{
    /// <summary>
    /// Parses value to decimal and checks that it is greater than 0
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ZeroValidationRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public ValidatableObject<T> Owner { get; set; }

        public bool Validate(T value)
        {
            // Null always fails.
            if (value == null)
            {
                return false;
            }

            decimal decimalValue;
            // Text that does not parse leaves 0, so it fails like zero or a negative amount. For
            // example, "abc" and "-1" fail, while "0.01" passes.
            decimal.TryParse(value.ToString(), out decimalValue);

            return decimalValue > 0m;
        }
    }
}
