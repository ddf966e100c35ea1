/*
 * Base for form fields. On top of the shared property data it keeps editable, required, default
 * and current values, and routes every CurrentValue assignment through a changing/changed event
 * pair. Init runs after the base fields are filled: it reads "required" and "defaultValue" from
 * the rules and "current" from the values.
 */
using System;

namespace Fenmetor.BribeTec.Common.BusinessRuleEngine
{
    public abstract class BreFieldPropertyBase<T> : BrePropertyBase<T>, IBreFieldProperty<T>
    {
        private bool _isEditable;
        private bool _isRequired;
        private T _defaultValue;
        private T _currentValue;

        protected BreFieldPropertyBase(BrePropertyDto dto) : base(dto)
        {
        }

        public bool IsEditable { get => _isEditable; set => SetProperty(ref _isEditable, value); }
        public bool IsRequired { get => _isRequired; set => SetProperty(ref _isRequired, value); }
        public T DefaultValue { get => _defaultValue; set => SetProperty(ref _defaultValue, value); }

        public event EventHandler<ValueChangedEventArgs<T>> ValueChanged;
        public event EventHandler<ValueChangingEventArgs<T>> ValueChanging;
        public T CurrentValue { get => _currentValue; set => SetCurrentValue(value); }

        /// <summary>
        /// A ValueChanging handler may replace the incoming value by setting NewValue, and that
        /// replacement is what gets stored and reported to ValueChanged.
        /// </summary>
        private void SetCurrentValue(T value)
        {
            var oldValue = _currentValue;
            var newValue = value;

            var changingHandler = ValueChanging;
            if (changingHandler != null)
            {
                var changingArgs = new ValueChangingEventArgs<T>(oldValue, newValue);
                changingHandler.Invoke(this, changingArgs);
                newValue = changingArgs.NewValue;
            }

            // When SetProperty reports a change, ValueChanged fires with the old and final values.
            // Otherwise PropertyChanged is still raised, for example when a ValueChanging handler
            // put the old value back.
            var valueChanged = SetProperty(ref _currentValue, newValue, null, nameof(CurrentValue));
            if (valueChanged)
            {
                ValueChanged?.Invoke(this, new ValueChangedEventArgs<T>(oldValue, newValue));
            }
            else
            {
                OnPropertyChanged(nameof(CurrentValue));
            }
        }

        protected override void Init(BrePropertyDto dto)
        {
            base.Init(dto);
            if (dto == null) return;

            IsEditable = dto.IsEditable;

            if (dto.TryGetRule<bool>("required", out var required)) { IsRequired = required; }
            if (dto.TryGetRule<T>("defaultValue", out var defaultValue)) { DefaultValue = defaultValue; }
            // When reached from the constructor, no handlers can be attached yet, so this initial
            // assignment raises no ValueChanging or ValueChanged events.
            if (dto.TryGetValue<T>("current", out var value)) { CurrentValue = value; }
        }
    }
}
