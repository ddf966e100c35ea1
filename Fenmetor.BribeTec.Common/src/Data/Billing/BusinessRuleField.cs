/*
 * Extends ValidatableObject<T> so that assigning Value first checks for a real change, then offers
 * ValueChanging handlers a chance to veto, and only then stores the value in the base and raises
 * ValueChanged. The other properties hold display and editing settings for the field, each stored
 * through the base class's SetProperty.
 */
using System;
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Data.Validation;

namespace Fenmetor.BribeTec.Common.Data.Billing
{
    /// <summary>
    /// This class provides local validation for all properties in the field.
    /// </summary>
    public class BusinessRuleField<T> : ValidatableObject<T>
    {
        /// <summary>
        /// This will be raised after the value is changed.
        /// </summary>
        public event EventHandler<T> ValueChanged;

        /// <summary>
        /// This will be raised before the value has changed.
        /// </summary>
        public event EventHandler<ValueChangingEventArgs<T>> ValueChanging;

        private bool _isEditable;
        private bool _isVisible;
        private int? _maxLength;
        private string _formatting;
        private bool _localValidation;
        private bool _hasDiscount;

        public override T Value
        {
            get
            {
                return base.Value;
            }

            set
            {
                // Assigning a value equal to the current one, under EqualityComparer<T>.Default,
                // does nothing and raises no events.
                if (!EqualityComparer<T>.Default.Equals(base.Value, value))
                {
                    // Breaking here to allow the validation to occur.
                    if (ValueChanging != null && value != null)
                    {
                        // This step runs only when a handler is attached and the new value is
                        // non-null. Assigning null skips the veto and goes straight to storage.
                        var changingArgs = new ValueChangingEventArgs<T> {NewValue = value};
                        ValueChanging(this, changingArgs);
                        // If a handler sets StopValueChanging, the assignment is cancelled:
                        // base.Value keeps its old value and ValueChanged is not raised.
                        if (changingArgs.StopValueChanging)
                        {
                            return;
                        }
                    }

                    base.Value = value;
                    // Raised only after the base holds the new value, so handlers that read Value
                    // see the updated value.
                    ValueChanged?.Invoke(this, value);
                }
            }
        }

        public bool IsEditable
        {
            get => _isEditable;
            set => SetProperty(ref _isEditable, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public int? MaxLength
        {
            get => _maxLength;
            set => SetProperty(ref _maxLength, value);
        }

        public string Formatting
        {
            get => _formatting;
            set => SetProperty(ref _formatting, value);
        }

        public bool LocalValidation
        {
            get => _localValidation;
            set => SetProperty(ref _localValidation, value);
        }

        public bool HasDiscount
        {
            get => _hasDiscount;
            set => SetProperty(ref _hasDiscount, value);
        }
    }
}
