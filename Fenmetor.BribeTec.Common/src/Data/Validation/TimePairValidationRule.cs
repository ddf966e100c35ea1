/*
 * Checks a nullable time against the current value of another ValidatableObject<TimeSpan?>. The
 * rule subscribes to that object's PropertyChanged when it is built and re-runs its owner's
 * validation when the other value changes. Dispose removes the subscription.
 */
using System;
using System.ComponentModel;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    public class TimePairValidationRule : IValidationRule<TimeSpan?>, IDisposable
    {
        private readonly ValidatableObject<TimeSpan?> _objectToCompareTo;
        private readonly Char _compare = '>';

        #region Constructor
        public TimePairValidationRule(ValidatableObject<TimeSpan?> toCompare, Char compare)
        {
            // Testing for > or <
            _objectToCompareTo = toCompare;
            _objectToCompareTo.PropertyChanged += OnCompareObjectValueChanged;
            _compare = compare;
        }
        #endregion

        #region Public properties
        public string ValidationMessage { get; set; }
        public ValidatableObject<TimeSpan?> Owner { get; set; }
        #endregion

        #region Validate
        /// <summary>
        /// With '&gt;', value must be &gt;= the other time; with any other character it must be
        /// &lt;=. Equal times pass either way, and a null on either side passes. For example,
        /// '&gt;' with 09:00 against 08:30 passes.
        /// </summary>
        public bool Validate(TimeSpan? value)
        {
            if (!value.HasValue || !_objectToCompareTo.Value.HasValue)
            {
                // We don't to have value to compare to
                return true;
            }

            if (_compare == '>')
                return value.Value >= _objectToCompareTo.Value.Value;

            return value.Value <= _objectToCompareTo.Value.Value;
        }
        #endregion

        #region IDisposable

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// _disposed turns repeat calls into no-ops, so the handler is removed only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _objectToCompareTo.PropertyChanged -= OnCompareObjectValueChanged;
            }

            _disposed = true;
        }
        #endregion


        /// <summary>
        /// Owner is set by ValidatableObject.AddRule. The owner is revalidated only if its current
        /// value now passes, which clears a stale error. A change that makes the owner fail leaves
        /// its state as it was until it is validated again. The nameof check yields "Value"
        /// whatever the type argument is.
        /// </summary>
        private void OnCompareObjectValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Owner == null)
            {
                return;
            }

            if (e.PropertyName == nameof(ValidatableObject<DateTime>.Value) && Validate(Owner.Value))
            {
                Owner.Validate();
            }
        }
    }
}
