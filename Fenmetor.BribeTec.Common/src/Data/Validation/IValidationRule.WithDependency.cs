namespace Fenmetor.BribeTec.Common.Data.Validation
{
    /// <summary>
    /// Adds an overload taking a dependency value; the single-argument Validate inherited from the
    /// base still has to be implemented.
    /// </summary>
    public interface IValidationRule<T, TDependency> : IValidationRule<T>
    {
        /// <summary>
        /// Validates the specified value using dependency.
        /// </summary>
        bool Validate(T value, TDependency dependency);
    }
}
