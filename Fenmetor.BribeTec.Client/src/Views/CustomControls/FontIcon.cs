using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A label that shows one glyph of the icon fonts. Icon takes a key such as "thl-home"; the
    /// definition whose map holds the key gives the glyph and, for the running platform, the font
    /// family. A label that sets Text and FontFamily itself works without Icon.
    /// </summary>
    public class FontIcon : Label
    {
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(FontIcon), null, propertyChanged: OnIconChanged);

        /// <summary>
        /// Run on a tap. Setting it adds the tap recognizer once; clearing it leaves the recognizer,
        /// which then does nothing.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(FontIcon), null, propertyChanged: OnCommandChanged);

        private TapGestureRecognizer _tapGestureRecognizer;

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        private static void OnIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fontIcon = (FontIcon)bindable;
            var key = newValue as string;

            // An unknown or empty key clears the glyph rather than showing the key as text.
            if (string.IsNullOrEmpty(key))
            {
                fontIcon.Text = null;
                return;
            }

            var definition = FontIconDefinitions.Definitions.FirstOrDefault(d => d.Icons.ContainsKey(key));
            if (definition == null)
            {
                fontIcon.Text = null;
                return;
            }

            fontIcon.Text = definition.Icons[key].ToString();
            if (Device.RuntimePlatform != null && definition.FontFamily.TryGetValue(Device.RuntimePlatform, out var fontFamily))
            {
                fontIcon.FontFamily = fontFamily;
            }
        }

        private static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var fontIcon = (FontIcon)bindable;
            if (newValue != null && fontIcon._tapGestureRecognizer == null)
            {
                fontIcon._tapGestureRecognizer = new TapGestureRecognizer();
                fontIcon._tapGestureRecognizer.Tapped += (sender, args) =>
                {
                    var command = fontIcon.Command;
                    if (command != null && command.CanExecute(null))
                    {
                        command.Execute(null);
                    }
                };
                fontIcon.GestureRecognizers.Add(fontIcon._tapGestureRecognizer);
            }
        }
    }
}
