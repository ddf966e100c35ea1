/*
 * Wraps a rule engine field property in a validatable object. The constructor copies the field's
 * CurrentValue into Value, adds a required rule when the field is required, and then relays
 * property changes as IsValidChanged and ValueChanged events. Setting BypassValidation makes
 * Validate report valid with an empty error list, without running any rules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Fenmetor.BribeTec.Common.Data.Validation;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public class ValidatableBreProperty<T, TValue> : ValidatableObject<TValue>
        where T : IBreFieldProperty<TValue>
    {
        private bool _bypassValidation;

        public ValidatableBreProperty(T rules)
        {
            Rules = rules;
            // Value is set before the PropertyChanged handler is attached, so this initial copy
            // raises neither ValueChanged nor IsValidChanged.
            Value = rules.CurrentValue;
            // This virtual call runs from the constructor, so a subclass override executes before
            // that subclass's own constructor body.
            SetupCommonValidationRules();

            PropertyChanged += ValidatableBrePropertyPropertyChanged;
        }

        public event EventHandler IsValidChanged;

        public event EventHandler<TValue> ValueChanged;

        public T Rules { get; }

        public bool BypassValidation
        {
            get => _bypassValidation;
            set
            {
                // Validate runs only when SetProperty reports a change. Turning the bypass back
                // off re-runs the base rules, so errors come back.
                if (SetProperty(ref _bypassValidation, value))
                {
                    Validate();
                }
            }
        }

        public override bool Validate()
        {
            if (BypassValidation)
            {
                Errors = new List<string>();
                IsValid = true;
                return IsValid;
            }

            return base.Validate();
        }

        /// <summary>
        /// Setup common validation rules. Specific validation can be added to the implementing property.
        /// </summary>
        protected virtual void SetupCommonValidationRules()
        {
            if (Rules?.IsRequired == true)
            {
                AddRule(new RequiredValidationRule<TValue> { ValidationMessage = $"{Rules.DisplayName.ToFirstUpperCase()} is required" });
            }
        }

        private void ValidatableBrePropertyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsValid))
            {
                IsValidChanged?.Invoke(this, EventArgs.Empty);
            }
            else if (e.PropertyName == nameof(Value))
            {
                ValueChanged?.Invoke(this, Value);
            }
        }
    }
}
