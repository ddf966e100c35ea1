using System;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A time picker that can hold no time. NullableTime and Time follow each other; a null
    /// NullableTime leaves the picker at midnight until a time is picked. AccentColor, ErrorText
    /// and PlaceholderColor are drawn by the platform's text-input layout as for
    /// FloatingLabelPicker.
    /// </summary>
    public class FloatingLabelTimePicker : TimePicker
    {
        public static readonly BindableProperty NullableTimeProperty =
            BindableProperty.Create(nameof(NullableTime), typeof(TimeSpan?), typeof(FloatingLabelTimePicker), null, BindingMode.TwoWay,
                propertyChanged: OnNullableTimeChanged);

        public static readonly BindableProperty AccentColorProperty =
            BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(FloatingLabelTimePicker), Color.Accent);

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(FloatingLabelTimePicker), null);

        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(FloatingLabelTimePicker), Color.Default);

        public FloatingLabelTimePicker()
        {
            PropertyChanged += (sender, args) =>
            {
                // A time picked by the user becomes the nullable value.
                if (args.PropertyName == TimeProperty.PropertyName && NullableTime != Time)
                {
                    NullableTime = Time;
                }
            };
        }

        public TimeSpan? NullableTime
        {
            get => (TimeSpan?)GetValue(NullableTimeProperty);
            set => SetValue(NullableTimeProperty, value);
        }

        public Color AccentColor
        {
            get => (Color)GetValue(AccentColorProperty);
            set => SetValue(AccentColorProperty, value);
        }

        public string ErrorText
        {
            get => (string)GetValue(ErrorTextProperty);
            set => SetValue(ErrorTextProperty, value);
        }

        public Color PlaceholderColor
        {
            get => (Color)GetValue(PlaceholderColorProperty);
            set => SetValue(PlaceholderColorProperty, value);
        }

        private static void OnNullableTimeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (FloatingLabelTimePicker)bindable;
            var time = (TimeSpan?)newValue ?? TimeSpan.Zero;
            if (picker.Time != time)
            {
                picker.Time = time;
            }
        }
    }
}
