/*
 * Shows a nullable date as read-only text over an underline and leaves the choice of a date to a
 * command. Every property that affects the display, plus the base Placeholder and
 * PlaceholderColor, goes through UpdateText. UpdateText rebuilds the label text, its colour and
 * the underline colour from the current values. The control itself only reads NullableDate; a new
 * date arrives when the two-way bound value is set from outside, which redraws the field through
 * the change callback.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A date field that can be empty. It shows NullableDate in Format, or the placeholder while
    /// there is no date. Choosing a date is left to PickerCommand (the pages open a calendar
    /// popup), which a tap on the field runs.
    /// </summary>
    public class ValidatableDatePicker : ControlView
    {
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(ValidatableDatePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableDatePicker)bindable).UpdateText());

        /// <summary>
        /// The default "d" is the current culture's short date pattern.
        /// </summary>
        public static readonly BindableProperty FormatProperty =
            BindableProperty.Create(nameof(Format), typeof(string), typeof(ValidatableDatePicker), "d",
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableDatePicker)bindable).UpdateText());

        public static readonly BindableProperty AccentColorProperty =
            BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(ValidatableDatePicker), Color.Blue,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableDatePicker)bindable).UpdateText());

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ValidatableDatePicker), Color.Gray,
                propertyChanged: (bindable, oldValue, newValue) => ((ValidatableDatePicker)bindable).UpdateText());

        public static readonly BindableProperty PickerCommandProperty =
            BindableProperty.Create(nameof(PickerCommand), typeof(ICommand), typeof(ValidatableDatePicker));

        private readonly Label _dateLabel;
        private readonly BoxView _underline;

        public ValidatableDatePicker()
        {
            _dateLabel = new Label { FontSize = 16, VerticalTextAlignment = TextAlignment.Center, MinimumHeightRequest = 36 };
            _underline = new BoxView { HeightRequest = 1, Color = Color.Gray };
            View = new StackLayout { Spacing = 4, Children = { _dateLabel, _underline } };
            IconSource = "thl-calendar-full";

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, args) =>
            {
                var command = PickerCommand;
                // The field takes no focus of its own, so a tap is the only way in. The tap does
                // nothing while the control is disabled or the command refuses. The command gets a
                // null parameter, so it must know from its own context which date to change.
                if (IsEnabled && command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }
            };
            GestureRecognizers.Add(tapGestureRecognizer);

            PropertyChanged += (sender, args) =>
            {
                // Placeholder and its colour are base properties with no callback here, so their
                // changes are caught by name.
                if (args.PropertyName == PlaceholderProperty.PropertyName || args.PropertyName == PlaceholderColorProperty.PropertyName)
                {
                    UpdateText();
                }
            };

            UpdateText();
        }

        public DateTime? NullableDate
        {
            get => (DateTime?)GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        public string Format
        {
            get => (string)GetValue(FormatProperty);
            set => SetValue(FormatProperty, value);
        }

        public Color AccentColor
        {
            get => (Color)GetValue(AccentColorProperty);
            set => SetValue(AccentColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public ICommand PickerCommand
        {
            get => (ICommand)GetValue(PickerCommandProperty);
            set => SetValue(PickerCommandProperty, value);
        }

        private void UpdateText()
        {
            // Skips calls that arrive before the constructor has created the label.
            if (_dateLabel == null)
            {
                return;
            }

            var date = NullableDate;
            if (date.HasValue)
            {
                // A null or empty Format falls back to "d". A single-character Format that is not
                // a standard date specifier makes ToString throw FormatException.
                _dateLabel.Text = string.IsNullOrEmpty(Format) ? date.Value.ToString("d") : date.Value.ToString(Format);
                _dateLabel.TextColor = TextColor;
                _underline.Color = AccentColor;
            }
            else
            {
                // With no date, the label itself shows the placeholder text, and the underline
                // takes the placeholder colour instead of the accent colour.
                _dateLabel.Text = Placeholder;
                _dateLabel.TextColor = PlaceholderColor;
                _underline.Color = PlaceholderColor;
            }

            // Focus is always passed as false because the field never takes keyboard focus; only
            // emptiness decides the floating placeholder.
            UpdateFloatingPlaceholder(false, !date.HasValue);
        }
    }
}
