/*
 * Chooses the email keyboard only when the value is exactly "selectEmployeeIdentifier", compared
 * case-sensitively. Every other value, null included, gets the default keyboard.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class PageIdentifierToKeyboardTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is string pageIdentifier) ||                
                pageIdentifier != "selectEmployeeIdentifier" ? Keyboard.Default : Keyboard.Email;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
