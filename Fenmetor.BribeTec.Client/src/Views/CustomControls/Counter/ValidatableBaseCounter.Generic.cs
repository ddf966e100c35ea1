/*
 * Implements a numeric up/down counter generic over a value type T, and leaves the arithmetic, the
 * parsing and the default step to subclasses. Value, MinValue and MaxValue are object-typed
 * bindable properties that coercion turns into T by parsing their text, so null means unset and
 * any other input must parse. Button steps go through TryIncreaseValue/TryDecreaseValue and typed
 * text goes through the entry's TextChanged handler, and both paths write Value. Each Value or
 * StringFormat change refreshes FormattedValue, which is Value as text in StringFormat or in the
 * subclass default format, and each focus change reformats it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls.Counter
{
    public abstract class ValidatableBaseCounter<T> : ValidatableBaseCounter
        where T : struct, IComparable<T>, IFormattable
    {
        /// <summary>
        /// Coercion runs before the value is stored, so by the time OnValuePropertyChanged fires,
        /// Value holds a boxed T or null.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(ValidatableBaseCounter<T>), null, BindingMode.TwoWay, propertyChanged: OnValuePropertyChanged, coerceValue: CoerceValue);

        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create(nameof(MaxValue), typeof(object), typeof(ValidatableBaseCounter<T>), null, BindingMode.OneWay, coerceValue: CoerceValue);

        public static readonly BindableProperty MinValueProperty = BindableProperty.Create(nameof(MinValue), typeof(object), typeof(ValidatableBaseCounter<T>), null, BindingMode.OneWay, coerceValue: CoerceValue);

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(ValidatableBaseCounter<T>), string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty ButtonBackgroundColorProperty = BindableProperty.Create(nameof(ButtonBackgroundColor), typeof(Color), typeof(ValidatableBaseCounter<T>), Color.Blue);

        public static readonly BindableProperty ButtonTextColorProperty = BindableProperty.Create(nameof(ButtonTextColor), typeof(Color), typeof(ValidatableBaseCounter<T>), Color.White);

        /// <summary>
        /// The default comes from the subclass through defaultValueCreator, so each counter gets
        /// its type's step; default(T) would add zero and leave the value unchanged.
        /// </summary>
        public static readonly BindableProperty IncreaseValueProperty = BindableProperty.Create(nameof(IncreaseValue), typeof(T), typeof(ValidatableBaseCounter<T>), default(T), BindingMode.OneWay, defaultValueCreator: CreateDefaultValueForIncreaseDependencyProperty);

        public static readonly BindableProperty ErrorsProperty = BindableProperty.Create(nameof(Errors), typeof(List<string>), typeof(ValidatableBaseCounter<T>), new List<string>(), BindingMode.OneWay);

        /// <summary>
        /// OneWayToSource: the control writes this text out to the binding target and never reads
        /// it back from the binding.
        /// </summary>
        public static readonly BindableProperty FormattedValueProperty = BindableProperty.Create(nameof(FormattedValue), typeof(string), typeof(ValidatableBaseCounter<T>), null, BindingMode.OneWayToSource);

        public static readonly BindableProperty StringFormatProperty = BindableProperty.Create("StringFormatProperty", typeof(string), typeof(ValidatableBaseCounter<T>), null, BindingMode.OneWay, propertyChanged: OnStringFormatPropertyChanged);

        public ValidatableBaseCounter()
        {
            Content = new ValidatableCounterView();
            // propertyChanged does not fire for a default value, so the entry handlers for the
            // default IsEditableByKeyboard (true) are wired here. Content must be set first
            // because the handler reads the entry from it.
            OnIsEditableByKeyboardChanged(IsEditableByKeyboard);
        }

        public object Value
        {
            get
            {
                return GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public object MaxValue
        {
            get
            {
                return GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }

        public string Placeholder
        {
            get
            {
                return (string)GetValue(PlaceholderProperty);
            }
            set
            {
                SetValue(PlaceholderProperty, value);
            }
        }

        public object MinValue
        {
            get
            {
                return GetValue(MinValueProperty);
            }
            set
            {
                SetValue(MinValueProperty, value);
            }
        }

        public Color ButtonBackgroundColor
        {
            get
            {
                return (Color)GetValue(ButtonBackgroundColorProperty);
            }
            set
            {
                SetValue(ButtonBackgroundColorProperty, value);
            }
        }

        public Color ButtonTextColor
        {
            get
            {
                return (Color)GetValue(ButtonTextColorProperty);
            }
            set
            {
                SetValue(ButtonTextColorProperty, value);
            }
        }

        public T IncreaseValue
        {
            get
            {
                return (T)GetValue(IncreaseValueProperty);
            }
            set
            {
                SetValue(IncreaseValueProperty, value);
            }
        }

        public List<string> Errors
        {
            get
            {
                return (List<string>)GetValue(ErrorsProperty);
            }
            set
            {
                SetValue(ErrorsProperty, value);
            }
        }

        public string StringFormat
        {
            get
            {
                return (string)GetValue(StringFormatProperty);
            }
            set
            {
                SetValue(StringFormatProperty, value);
            }
        }

        public string FormattedValue
        {
            get { return (string)GetValue(FormattedValueProperty); }

            set { SetValue(FormattedValueProperty, value); }
        }

        protected internal sealed override void TryDecreaseValue()
        {
            if (Value == null) // if value is NULL, set it to the default value within the min/max limits
            {
                // Clamps default(T) into the limits: with MinValue 5 and a null value, the first
                // press in either direction yields 5, not a step from zero.
                TryGetValueWithinMinMaxLimits(default(T), out T tValue);
                Value = tValue;
                // Called here as well as through OnValuePropertyChanged, because assigning an
                // unchanged value raises no change, and RefreshFormattedValue keeps text that
                // already parses to the same value.
                UpdateFormattedValue(tValue);
            }
            else if (MinValue != null && SubstractValues(((T?)Value).Value, IncreaseValue).CompareTo((T)MinValue) < 0)
            {
                // A step that would go below MinValue is rejected, not clamped: with value 1, step
                // 2 and min 0, the result -1 is below 0, so the value stays 1.
                return;
            }
            else
            {
                // After coercion, Value is an object holding a boxed T, so it is unboxed through
                // T? before the subclass arithmetic.
                Value = SubstractValues(((T?)Value).Value, IncreaseValue);
                UpdateFormattedValue(((T?)Value).Value);
            }
        }

        protected internal sealed override void TryIncreaseValue()
        {
            if (Value == null) // if value is NULL, set it to the default value within the min/max limits
            {
                TryGetValueWithinMinMaxLimits(default(T), out T tValue);
                Value = tValue;
                UpdateFormattedValue(tValue);
            }
            else if (MaxValue != null && AddValues(((T?)Value).Value, IncreaseValue).CompareTo((T)MaxValue) > 0)
            {
                // Same as the decrease case: with value 9, step 2 and max 10, the result 11
                // exceeds 10, so the value stays 9 instead of becoming 10.
                return;
            }
            else
            {
                Value = AddValues(((T?)Value).Value, IncreaseValue);
                UpdateFormattedValue(((T?)Value).Value);
            }
        }

        protected abstract T AddValues(T value, T increaseValue);

        protected abstract T SubstractValues(T value, T increaseValue);

        protected abstract T GetDefaultIncreaseValue();

        /// <summary>
        /// Coercion of Value, MinValue and MaxValue calls this on their ToString text, and so do
        /// the entry handler and RefreshFormattedValue, so it must accept every string
        /// CanParseValue accepts.
        /// </summary>
        protected abstract T ParseValue(string value);

        /// <summary>
        /// Gate for typed text; text it rejects is rolled back in CounterEntry_TextChanged.
        /// </summary>
        protected abstract bool CanParseValue(string value);

        /// <summary>
        /// Null lets UpdateFormattedValue fall back to T's general format when StringFormat is
        /// blank.
        /// </summary>
        protected virtual string GetDefaultStringFormatValue()
        {
            return null;
        }

        protected override void OnIsEditableByKeyboardChanged(bool isEditableByKeyboard)
        {
            var counterView = ((ValidatableCounterView) Content).CounterEntryControl;

            // Turning editing off only disables the entry; the handlers stay attached.
            counterView.IsEnabled = isEditableByKeyboard;
            if (isEditableByKeyboard)
            {
                // Removing before adding keeps exactly one subscription, since this runs from the
                // constructor and again on each change to true.
                counterView.TextChanged -= CounterEntry_TextChanged;
                counterView.TextChanged += CounterEntry_TextChanged;

                counterView.FocusChanged -= CounterEntry_FocusChanged;
                counterView.FocusChanged += CounterEntry_FocusChanged;
            }
        }

        private static object CoerceValue(BindableObject bindable, object value)
        {
            if (value == null)
                return null;
            // Every non-null input goes through its text, so both a string such as "7" and a boxed
            // number of another type end up stored as T.
            return ((ValidatableBaseCounter<T>)bindable).ParseValue(value?.ToString());
        }

        private static object CreateDefaultValueForIncreaseDependencyProperty(BindableObject bindable)
        {
            return ((ValidatableBaseCounter<T>) bindable).GetDefaultIncreaseValue();
        }

        private static void OnStringFormatPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            RefreshFormattedValue(bindable);
        }

        private static void OnValuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            RefreshFormattedValue(bindable);
        }

        private static void RefreshFormattedValue(BindableObject bindable)
        {
            var baseCounter = (ValidatableBaseCounter<T>) bindable;
            var value = (T?)baseCounter.Value;

            if (value == null) // if value is NULL, set FormattedValue to empty
            {
                baseCounter.FormattedValue = string.Empty;
                return;
            }

            // Text that already parses to the same value is left alone, so for an integer counter
            // a typed "007" is not rewritten to "7" while the user edits.
            if (baseCounter.ParseValue(baseCounter.FormattedValue).ToString() == value.Value.ToString())
            {
                return;
            }
            
            baseCounter.UpdateFormattedValue(value.Value);
        }

        /// <summary>
        /// Returns true only when it had to clamp. MinValue is checked first, so if MinValue
        /// exceeds MaxValue the result is MinValue. Example: 15 with limits 0..10 gives 10 and
        /// true.
        /// </summary>
        private bool TryGetValueWithinMinMaxLimits(T value, out T tValue)
        {
            if (MinValue != null && value.CompareTo((T) MinValue) < 0)
            {
                tValue = (T) MinValue;
                return true;
            }
            if (MaxValue != null && value.CompareTo((T)MaxValue) > 0)
            {
                tValue = (T)MaxValue;
                return true;
            }

            tValue = value;
            return false;
        }

        private void UpdateFormattedValue(T value)
        {
            var stringFormatValue = StringFormat;
            var defaultStringFormatValue = GetDefaultStringFormatValue();

            // A blank StringFormat falls back to the subclass format. The null provider means the
            // current culture, so with format "N2" the value 3.5 shows as "3.50" under an English
            // culture.
            if (string.IsNullOrWhiteSpace(stringFormatValue))
                FormattedValue = value.ToString(defaultStringFormatValue, null);
            else
                FormattedValue = value.ToString(stringFormatValue, null);
        }

        private void CounterEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = sender as ValidatableEntry;

            if (!CanParseValue(e.NewTextValue))
            {
                // Putting back the old text undoes the keystroke; this assignment itself raises
                // TextChanged again.
                entry.Text = e.OldTextValue;
                return;
            }
            
            var value = ParseValue(entry.Text);
            if (TryGetValueWithinMinMaxLimits(value, out var tValue))
            {
                // Out-of-range text is replaced by the limit: with MaxValue 10, typing "15" sets
                // Value to 10 through coercion of the string, and sets FormattedValue to "10"
                // without StringFormat.
                Value = FormattedValue = tValue.ToString();
            }
            else
            {
                // In-range text keeps exactly what the user typed; applying the format waits for
                // the next focus change.
                Value = value;
            }
        }

        private void CounterEntry_FocusChanged(object sender, FocusEventArgs focusEventArgs)
        {
            // Runs both when the entry gains focus and when it loses it, and applies the format to
            // the stored value, turning a typed "3" into "3.00" with format "F2".
            if (Value is T && ((T?) Value).HasValue)
            {
                var value = (T) Value;
                UpdateFormattedValue(value);
            }
        }
    }
}
