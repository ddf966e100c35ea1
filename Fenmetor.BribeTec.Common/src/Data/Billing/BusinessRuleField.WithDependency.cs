using Fenmetor.BribeTec.Common.Data.Validation;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    /// <summary>
    /// This class provides local validation for all properties in the field.
    /// This class also allows validation of certain properties against another object.
    /// Example:
    /// On the start date field, we can check if the start date exceeds the end date.
    /// </summary>
    public class BusinessRuleField<T, TDependency> : BusinessRuleField<T>
    {
        /// <summary>
        /// Holds the rules that compare this field's value with another field's value.
        /// </summary>
        private ValidatableObject<TDependency, T> _dependencyObject;

        /// <summary>
        /// The dependency object is created in the constructor, so it is never null unless it is
        /// replaced later.
        /// </summary>
        public BusinessRuleField()
        {
            DependencyObject = new ValidatableObject<TDependency, T>();
        }

        /// <summary>
        /// This object contains all the conditional rules to run against another object.
        /// </summary>
        public ValidatableObject<TDependency, T> DependencyObject
        {
            get => _dependencyObject;
            set => SetProperty(ref _dependencyObject, value);
        }

        /// <summary>
        /// This method validates the current field against all of its rules and applies the conditional rules between two fields as well.
        /// </summary>
        /// <param name="dependencyValue">This is the object that the current field should be validated against.</param>
        /// <returns>True if valid. False if an error occurs.</returns>
        public bool ValidateDependency(TDependency dependencyValue)
        {
            // The other field's value is stored first because the rules read it when checking this
            // value.
            DependencyObject.Value = dependencyValue;

            // The check runs against this field's current Value.
            bool result = DependencyObject.ValidateAgainstObject(this.Value);
            if (!result)
            {
                // The errors are copied only when validation fails, so on success any earlier
                // errors on this field are left as they were.
                Errors = DependencyObject.Errors;
            }

            return result;
        }

        public void AddDependencyObjectRule(IValidationRule<TDependency, T> rule)
        {
            DependencyObject.AddRule(rule);
        }

        public void RemoveDependencyObjectRule(IValidationRule<TDependency, T> rule)
        {
            DependencyObject.RemoveRule(rule);
        }
    }
}
