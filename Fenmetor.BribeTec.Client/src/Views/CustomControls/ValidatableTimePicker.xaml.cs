/*
 * A time-picker control that exposes a nullable TimeSpan as a two-way bindable value, with one-way
 * styling properties for format, accent color, text color and font size. Its floating placeholder
 * is refreshed from the inner TimePicker's focus and whether a value exists. The refresh happens
 * on construction, when the value switches between null and non-null, and on focus changes while
 * the value is empty. A non-null picker command makes the inner TimePicker input-transparent.
 */
namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.Windows.Input;

    public partial class ValidatableTimePicker : ControlView
    {
        /// <summary>
        /// The colon is escaped because TimeSpan custom format strings treat an unescaped ':' as
        /// invalid, so "hh\:mm" renders 08:05 as "08:05".
        /// </summary>
        public static readonly BindableProperty FormatProperty = BindableProperty.Create(
            "Format",
            typeof(string),
            typeof(ValidatableTimePicker),
            @"hh\:mm", 
            BindingMode.OneWay);

        /// <summary>
        /// No default value is given, so the time starts as null, which HasValue reads as empty.
        /// </summary>
        public static readonly BindableProperty NullableTimeProperty = BindableProperty.Create(
            "NullableTime",
            typeof(TimeSpan?),
            typeof(ValidatableTimePicker), 
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: NullableTimePropertyChanged); 

        public static readonly BindableProperty AccentColorProperty = BindableProperty.Create(
            "AccentColor",
            typeof(Color),
            typeof(ValidatableTimePicker),
            Color.Blue,
            BindingMode.OneWay);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            "TextColor",
            typeof(Color),
            typeof(ValidatableTimePicker),
            Color.Gray,
            BindingMode.OneWay);

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            "FontSize",
            typeof(double),
            typeof(ValidatableTimePicker),
            0.0,
            BindingMode.OneWay);

        /// <summary>
        /// Bindings set the value through SetValue and bypass the CLR setter, so this callback is
        /// what applies InputTransparent for bound commands.
        /// </summary>
        public static readonly BindableProperty PickerCommandProperty = BindableProperty.Create(
            "PickerCommand",
            typeof(ICommand),
            typeof(ValidatableTimePicker),
            propertyChanged: (bindable, oldValue, newValue) =>
                ((ValidatableTimePicker)bindable).TimePicker.InputTransparent = newValue != null);

        private static void NullableTimePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var textField = bindable as ValidatableTimePicker;
            if (textField == null) return;

            // The placeholder only changes when the value crosses the null boundary; going from
            // 08:00 to 09:15 leaves it untouched.
            if (oldValue == null || newValue == null)
            {
                textField.UpdateFloatingPlaceholder();
            }
        }

        public ValidatableTimePicker()
        {
            this.InitializeComponent();
            // Applies the initial state, which is unfocused and empty while NullableTime has no
            // value.
            this.UpdateFloatingPlaceholder();
        }

        public TimeSpan? NullableTime
        {
            get => (TimeSpan?)GetValue(NullableTimeProperty);
            set => SetValue(NullableTimeProperty, value);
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

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public ICommand PickerCommand {
            get => (ICommand)GetValue(PickerCommandProperty);
            set {
                SetValue(PickerCommandProperty, value);
                // Applies the same rule as the property's change callback when the command is
                // assigned in code.
                TimePicker.InputTransparent = value != null;
            }
        }

        private void PickerFocusChanged(object sender, FocusEventArgs e)
        {
            // With a value present, the placeholder stays floated whatever the focus, so only
            // empty pickers react to focus.
            if (!this.HasValue())
            {
                this.UpdateFloatingPlaceholder();
            }
        }

        /// <summary>
        /// Hands the current focus and emptiness to the two-argument overload, which decides the
        /// placeholder's state.
        /// </summary>
        private void UpdateFloatingPlaceholder() => this.UpdateFloatingPlaceholder(this.TimePicker.IsFocused, !HasValue());

        private bool HasValue() => this.NullableTime != null;
    }
}
