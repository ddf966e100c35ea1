using Fenmetor.BribeTec.Client.Core.Helpers;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// An entry whose placeholder floats above the text once there is text. AccentColor tints the
    /// floating placeholder and the underline while focused; ErrorText is shown under the field by
    /// the platform's text-input layout. ExtendedKeyboard chooses the keyboard, including the
    /// decimal keyboards Keyboard does not have.
    /// </summary>
    public class FloatingLabelEntry : Entry
    {
        public static readonly BindableProperty AccentColorProperty =
            BindableProperty.Create(nameof(AccentColor), typeof(Color), typeof(FloatingLabelEntry), Color.Accent);

        public static readonly BindableProperty ErrorTextProperty =
            BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(FloatingLabelEntry), null);

        public static readonly BindableProperty ExtendedKeyboardProperty =
            BindableProperty.Create(nameof(ExtendedKeyboard), typeof(ExtendedKeyboard), typeof(FloatingLabelEntry), ExtendedKeyboard.Default,
                propertyChanged: OnExtendedKeyboardChanged);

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

        public ExtendedKeyboard ExtendedKeyboard
        {
            get => (ExtendedKeyboard)GetValue(ExtendedKeyboardProperty);
            set => SetValue(ExtendedKeyboardProperty, value);
        }

        /// <summary>
        /// The Xamarin.Forms keyboard nearest to an extended one; the decimal keyboards use the
        /// numeric one.
        /// </summary>
        private static Keyboard ToKeyboard(ExtendedKeyboard extendedKeyboard)
        {
            switch (extendedKeyboard)
            {
                case ExtendedKeyboard.Chat:
                    return Keyboard.Chat;
                case ExtendedKeyboard.Email:
                    return Keyboard.Email;
                case ExtendedKeyboard.Numeric:
                    return Keyboard.Numeric;
                case ExtendedKeyboard.Telephone:
                    return Keyboard.Telephone;
                case ExtendedKeyboard.Text:
                    return Keyboard.Text;
                case ExtendedKeyboard.Url:
                    return Keyboard.Url;
                case ExtendedKeyboard.Plain:
                    return Keyboard.Plain;
                case ExtendedKeyboard.Default:
                    return Keyboard.Default;
                default:
                    return Keyboard.Numeric;
            }
        }

        private static void OnExtendedKeyboardChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((FloatingLabelEntry)bindable).Keyboard = ToKeyboard((ExtendedKeyboard)newValue);
        }
    }
}
