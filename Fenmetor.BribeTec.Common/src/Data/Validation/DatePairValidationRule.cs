using System;
using System.ComponentModel;

namespace Fenmetor.BribeTec.Common.Data.Validation
{
    /// <summary>
    /// Checks a date against the current value of another ValidatableObject. The compare character
    /// '&gt;' requires on-or-after; any other character requires on-or-before.
    /// </summary>
    public class DatePairValidationRule : IValidationRule<DateTime?>, IDisposable
    {
        private readonly ValidatableObject<DateTime?> _objectToCompareTo;
        private readonly Char _compare = '>';

        #region Constructor
        public DatePairValidationRule(ValidatableObject<DateTime?> toCompare, Char compare)
        {
            // Testing for > or <
            _objectToCompareTo = toCompare;
            // The rule keeps this subscription until it is disposed, so its Owner is re-validated
            // whenever the other side's Value changes.
            _objectToCompareTo.PropertyChanged += OnCompareObjectValueChanged;
            _compare = compare;
        }
        #endregion

        #region Public properties
        public string ValidationMessage { get; set; }
        public ValidatableObject<DateTime?> Owner { get; set; }
        #endregion

        #region Validate
        public bool Validate(DateTime? value)
        {
            // If either date is missing the rule passes, so a pair with only one side filled in is
            // never flagged.
            if (!value.HasValue || !_objectToCompareTo.Value.HasValue)
            {
                // We don't to have value to compare to
                return true;
            }

            // Comparing dates with >=, because validation have to be passed when both dates are equal
            // More logical will be to compare DateTime's, but this requires working with timezone info, for example,
            // (if we make DateTime datType Nullable), person can select 31-08-15T00:10-00:00 and 01-09-15T23:58-03:00. 
            // On their timezones day 2 days, but really it is only 1 day and 2 mins

            if (_compare == '>')
                return value.Value.Date >= _objectToCompareTo.Value.Value.Date;

            // Only the Date parts are compared, so the same day passes both ways. For example,
            // 10:00 and 09:00 on one day are equal here.
            return value.Value.Date <= _objectToCompareTo.Value.Value.Date;
        }
        #endregion

        #region IDisposable

        private bool _disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Unsubscribing stops the compared object from keeping this rule alive and from
                // re-validating its Owner.
                _objectToCompareTo.PropertyChanged -= OnCompareObjectValueChanged;
            }

            _disposed = true;
        }
        #endregion


        private void OnCompareObjectValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ValidatableObject<DateTime>.Value))
            {
                Owner?.Validate();
            }
        }
    }
}
