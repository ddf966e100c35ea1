using System;
using System.Globalization;
using Fenmetor.BribeTec.Client.Helpers;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// Translates a bound text key, such as a menu title, into the user's language. A key with no
    /// translation shows as it is.
    /// </summary>
    public class TranslateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = value as string;
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }

            var translation = Translator.Instance?.Translate(key);
            return string.IsNullOrEmpty(translation) ? key : translation;
        }

        /// <summary>
        /// A two-way binding writes the shown text back unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
