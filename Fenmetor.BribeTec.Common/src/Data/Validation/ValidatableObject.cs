using System.Collections.Generic;
using System.Linq;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    /// <summary>
    ///     Encapsulates a value and exposes it to ValidationRules
    /// </summary>
    public class ValidatableObject<T> : ObservableObject
    {
        /// <summary>
        /// Errors is replaced with a new list on each validation, so listeners see a property
        /// change and not an edit to the list.
        /// </summary>
        private List<string> _errors;
        private T _value;

        private bool _isValid;
        private bool _isDirty;

        private readonly List<IValidationRule<T>> _validations;
        private readonly object _validationsLock;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ValidatableObject{T}" /> class.
        /// </summary>
        public ValidatableObject()
        {
            this._validationsLock = new object();
            this._isValid = true;
            this._errors = new List<string>();
            this._validations = new List<IValidationRule<T>>();
        }

        /// <summary>
        ///     Gets the validations.
        /// </summary>
        /// <value>The validations.</value>
        public List<IValidationRule<T>> Validations
        {
            get
            {
                return this._validations;
            }
        }

        /// <summary>
        ///     Gets or sets the errors.
        /// </summary>
        /// <value>The errors.</value>
        public List<string> Errors
        {
            get
            {
                return _errors;
            }
            set
            {
                SetProperty(ref _errors, value);
            }
        }

        /// <summary>
        ///     Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        /// <remarks>
        ///     Validation occurs whenever the value is set
        /// </remarks>
        public virtual T Value
        {
            get
            {
                return this._value;
            }

            set
            {
                // Validation runs only when SetProperty reports a change, so setting the same
                // value again does not re-validate.
                if (SetProperty(ref _value, value))
                {
                    Validate();
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                SetProperty(ref _isValid, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value><c>true</c> if this instance is dirty; otherwise, <c>false</c>.</value>
        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                // Setting IsDirty re-validates, which is how the first failed validation triggers
                // one extra pass.
                if (SetProperty(ref _isDirty, value))
                    Validate();
            }
        }

        /// <summary>
        /// Subclasses take this lock so that their own passes over Validations do not race AddRule
        /// and RemoveRule.
        /// </summary>
        protected object ValidationsLock { get { return _validationsLock; } }

        /// <summary>
        ///     Forces the validation of this value.
        /// </summary>
        public virtual bool Validate()
        {
            lock (ValidationsLock)
            {
                // Every rule runs against the current Value. The failing rules' messages are kept
                // in rule order and may contain duplicates or nulls.
                Errors = Validations.Where(x => !x.Validate(Value)).Select(x => x.ValidationMessage).ToList();
            }

            // A validatable object with no rules is always valid.
            IsValid = !Errors.Any();

            if (!IsValid)
            {
                // Once validation fails, IsDirty stays true; only outside code resets it. The
                // nested Validate from the IsDirty setter repeats this pass once.
                IsDirty = true;
            }

            if (IsDirty)
            {
                System.Console.WriteLine("Dirty property: " + typeof(T).Name);
            }

            return IsValid;
        }

        #region Rule management

        public void AddRule(IValidationRule<T> rule)
        {
            // Adding a rule does not validate, so IsValid keeps its old state until the next
            // Validate.
            rule.Owner = this;

            lock (ValidationsLock)
            {
                Validations.Add(rule);
            }
        }

        public void RemoveRule(IValidationRule<T> rule)
        {
            lock (ValidationsLock)
            {
                Validations.Remove(rule);
            }

            // Removing a rule re-validates at once, so an error raised only by that rule is
            // cleared.
            Validate();
        }

        /// <summary>
        /// Doesn't changes IsValid status and doesn't shows error
        /// Just peeks it
        /// </summary>
        public bool PeekIsValid()
        {
            lock (ValidationsLock)
            {
                // Runs the same rules as Validate but leaves Errors, IsValid and IsDirty
                // untouched.
                return !Validations.Any(x => !x.Validate(Value));
            }
        }

        #endregion
    }

    public class ValidatableObject<TDependency, T> : ValidatableObject<TDependency>
    {
        /// <summary>
        /// Only two-argument rules run here; single-value rules are skipped. Unlike Validate, this
        /// never sets IsDirty.
        /// </summary>
        public bool ValidateAgainstObject(T parent)
        {
            lock (ValidationsLock)
            {
                Errors = Validations.Where(x => x is IValidationRule<TDependency, T>)
                                    .Cast<IValidationRule<TDependency, T>>()
                                    .Where(x => !x.Validate(Value, parent))
                                    .Select(x => x.ValidationMessage)
                                    .ToList();
            }

            IsValid = !Errors.Any();

            return IsValid;
        }
    }
}
