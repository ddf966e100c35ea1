using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// Icon of a contact from its IsPrimaryContact flag: the primary-contact icon for the primary
    /// contact, the plain user icon for the others.
    /// </summary>
    public class ContactTypeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isPrimaryContact && isPrimaryContact ? "thl-primary-contact" : "thl-user";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
