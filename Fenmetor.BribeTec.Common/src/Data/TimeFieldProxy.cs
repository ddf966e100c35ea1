/*
 * Wraps a BusinessRuleField<TimeSpan?> as a bindable time field. The constructor copies the
 * field's editability, visibility and value, and takes limits and error text from the first
 * BetweenValidationRule it finds. It then listens to its own PropertyChanged so that later changes
 * to Value are raised again as ValueChanged.
 */
using System;
using System.Linq;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Validation;

namespace Fenmetor.BribeTec.Common.Data
{
    public class TimeFieldProxy : ObservableObject
    {
        private bool _isEditable;
        private bool _isVisible;
        private TimeSpan _minValue;
        private TimeSpan _maxValue;

        private TimeSpan _value;

        private string _errorMessage;

        public TimeFieldProxy(BusinessRuleField<TimeSpan?> businessRuleField)
        {
            this.IsEditable = businessRuleField.IsEditable;
            this.IsVisible = businessRuleField.IsVisible;
            // Value is non-nullable, so a null source value becomes TimeSpan.MinValue.
            Value = businessRuleField.Value ?? TimeSpan.MinValue;

            // Only the first between-rule is used. With none, Min and Max fall back to the full
            // TimeSpan range and ErrorMessage stays null.
            var timeValidation =
                businessRuleField.Validations.FirstOrDefault(v => v is BetweenValidationRule<TimeSpan?>) as
                    BetweenValidationRule<TimeSpan?>;

            this.MinValue = timeValidation?.Min ?? TimeSpan.MinValue;
            this.MaxValue = timeValidation?.Max ?? TimeSpan.MaxValue;
            this.ErrorMessage = timeValidation?.ValidationMessage;

            // The subscription comes last, so the assignments above do not raise ValueChanged;
            // only changes made after construction do.
            this.PropertyChanged += TimeFieldProxyVm_PropertyChanged;
        }

        private void TimeFieldProxyVm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.Value))
            {
                // The sender passed on is this proxy itself, because the proxy is handling its own
                // event.
                ValueChanged?.Invoke(sender, this.Value);
            }
        }

        /// <summary>
        /// Called when the time field changes.
        /// </summary>
        public event EventHandler<TimeSpan> ValueChanged;

        public bool IsEditable
        {
            get { return _isEditable; }
            set { SetProperty(ref _isEditable, value); }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { SetProperty(ref _isVisible, value); }
        }

        public TimeSpan MinValue
        {
            get { return _minValue; }
            set { SetProperty(ref _minValue, value); }
        }

        public TimeSpan MaxValue
        {
            get { return _maxValue; }
            set { SetProperty(ref _maxValue, value); }
        }

        public TimeSpan Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }
    }
}
