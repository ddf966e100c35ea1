using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A picker whose title floats above the selection once an item is chosen. AccentColor tints
    /// the floating title and the underline while focused; ErrorText is shown under the field by
    /// the platform's text-input layout. The title is drawn in PlaceholderColor.
    /// </summary>
    public class FloatingLabelPicker : Picker
    {
        public static readonly BindableProperty AccentColorProperty =
            BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(FloatingLabelPicker), Color.Accent);

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(FloatingLabelPicker), null);

        public static readonly BindableProperty PlaceholderColorProperty =
            BindableProperty.Create(nameof(PlaceholderColor), typeof(Color), typeof(FloatingLabelPicker), Color.Default,
                propertyChanged: (bindable, oldValue, newValue) => ((FloatingLabelPicker)bindable).TitleColor = (Color)newValue);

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
    }
}
