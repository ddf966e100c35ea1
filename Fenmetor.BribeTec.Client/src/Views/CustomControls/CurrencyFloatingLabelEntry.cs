/*
 * Edits a nullable decimal amount through an inner FloatingLabelEntry placed in the ControlView
 * frame after a currency symbol label. Typing flows from Entry_TextChanged into Value, refusing
 * unparsable or over-precise text by restoring the previous text, while changes to Value from
 * outside flow back through OnValueChanged and ShowValue. ShowValue writes the entry only when its
 * text differs, which stops the two directions from feeding each other in a loop, and both
 * directions parse and format with the current culture.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// An amount field: the currency symbol in front of a decimal entry inside the control frame.
    /// Value (two-way) is the parsed amount, null while the entry is empty; text that does not
    /// parse, or has more decimals than DecimalPlacesLimit allows, is refused. Leaving the field
    /// shows the amount with exactly that many decimals.
    /// </summary>
    public class CurrencyFloatingLabelEntry : ControlView
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(decimal?), typeof(CurrencyFloatingLabelEntry), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((CurrencyFloatingLabelEntry)bindable).OnValueChanged());

        public static readonly BindableProperty CurrencySymbolProperty =
            BindableProperty.Create(nameof(CurrencySymbol), typeof(string), typeof(CurrencyFloatingLabelEntry), null,
                propertyChanged: (bindable, oldValue, newValue) => ((CurrencyFloatingLabelEntry)bindable)._symbolLabel.Text = (string)newValue);

        /// <summary>
        /// Changing the limit reformats the current value at once; a negative limit is treated as
        /// zero by both ShowValue and the input check.
        /// </summary>
        public static readonly BindableProperty DecimalPlacesLimitProperty =
            BindableProperty.Create(nameof(DecimalPlacesLimit), typeof(int), typeof(CurrencyFloatingLabelEntry), 2,
                propertyChanged: (bindable, oldValue, newValue) => ((CurrencyFloatingLabelEntry)bindable).ShowValue());

        private readonly FloatingLabelEntry _entry;
        private readonly Label _symbolLabel;

        public CurrencyFloatingLabelEntry()
        {
            _symbolLabel = new Label { FontSize = 16, VerticalTextAlignment = TextAlignment.Center };
            _entry = new FloatingLabelEntry { Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand };
            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 4,
                Children = { _symbolLabel, _entry }
            };

            _entry.TextChanged += Entry_TextChanged;
            _entry.Focused += (sender, args) => UpdateFloatingPlaceholder(true, string.IsNullOrEmpty(_entry.Text));
            _entry.Unfocused += (sender, args) =>
            {
                ShowValue();
                UpdateFloatingPlaceholder(false, string.IsNullOrEmpty(_entry.Text));
            };

            // Placeholder, its colour and IsEnabled belong to the outer control, so they are
            // copied to the inner entry as they change; no change event fires for their defaults,
            // so the entry keeps its own until the first change.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == PlaceholderProperty.PropertyName)
                {
                    _entry.Placeholder = Placeholder;
                }
                else if (args.PropertyName == PlaceholderColorProperty.PropertyName)
                {
                    _entry.PlaceholderColor = PlaceholderColor;
                }
                else if (args.PropertyName == IsEnabledProperty.PropertyName)
                {
                    _entry.IsEnabled = IsEnabled;
                }
            };
        }

        public decimal? Value
        {
            get => (decimal?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public string CurrencySymbol
        {
            get => (string)GetValue(CurrencySymbolProperty);
            set => SetValue(CurrencySymbolProperty, value);
        }

        public int DecimalPlacesLimit
        {
            get => (int)GetValue(DecimalPlacesLimitProperty);
            set => SetValue(DecimalPlacesLimitProperty, value);
        }

        private void OnValueChanged()
        {
            // While the user types, the text is theirs; it is only rewritten when the value
            // comes from elsewhere.
            if (!_entry.IsFocused || TryParse(_entry.Text, out var typed) && typed != Value)
            {
                // Example: typing "12.5" sets Value to 12.5 and the text still parses to that
                // value, so it is left as typed instead of becoming "12.50"; a different value set
                // by a binding while focused replaces the text, provided the current text parses.
                ShowValue();
            }

            UpdateFloatingPlaceholder(_entry.IsFocused, Value == null);
        }

        private void ShowValue()
        {
            var value = Value;
            // Example: Value 12.5 with limit 2 gives format "F2" and "12.50" in a culture whose
            // decimal separator is a point; null gives an empty entry.
            var text = value.HasValue
                ? value.Value.ToString("F" + Math.Max(DecimalPlacesLimit, 0), CultureInfo.CurrentCulture)
                : string.Empty;
            // Skipping equal text avoids a TextChanged round trip that would set Value again.
            if (_entry.Text != text)
            {
                _entry.Text = text;
            }
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Blank or whitespace-only text clears the amount to null rather than being refused.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                Value = null;
                return;
            }

            if (!TryParse(e.NewTextValue, out var amount) || DecimalsOf(e.NewTextValue) > Math.Max(DecimalPlacesLimit, 0))
            {
                // Refused text is put back as it was; this raises TextChanged again with the old
                // text, which parses.
                _entry.Text = e.OldTextValue;
                return;
            }

            Value = amount;
        }

        private static bool TryParse(string text, out decimal amount)
        {
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out amount);
        }

        private static int DecimalsOf(string text)
        {
            var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            var index = text.IndexOf(separator, StringComparison.Ordinal);
            // Counts the characters after the first decimal separator: "12.345" with separator "."
            // has index 2 and length 6, giving 6 - 2 - 1 = 3, which a limit of 2 refuses; text
            // with no separator counts 0.
            return index < 0 ? 0 : text.Length - index - separator.Length;
        }
    }
}
