/*
 * Turns an icon key into a button caption: the first definition in FontIconDefinitions.Definitions
 * whose Icons map holds the key supplies the glyph as Text and, when it lists the running
 * platform, the FontFamily.
 */
using System.Linq;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.CustomControls
{
    /// <summary>
    /// A button whose face is one glyph of the icon fonts, chosen by its Icon key as FontIcon
    /// does.
    /// </summary>
    public class FontIconButton : Button
    {
        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(string), typeof(FontIconButton), null, propertyChanged: OnIconChanged);

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        private static void OnIconChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (FontIconButton)bindable;
            var key = newValue as string;
            var definition = string.IsNullOrEmpty(key) ? null : FontIconDefinitions.Definitions.FirstOrDefault(d => d.Icons.ContainsKey(key));
            // A null, empty or unknown key clears Text but keeps the last FontFamily.
            if (definition == null)
            {
                button.Text = null;
                return;
            }

            button.Text = definition.Icons[key].ToString();
            // A definition with no entry for this platform also leaves FontFamily as it was.
            if (Device.RuntimePlatform != null && definition.FontFamily.TryGetValue(Device.RuntimePlatform, out var fontFamily))
            {
                button.FontFamily = fontFamily;
            }
        }
    }
}
