using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// The e-mail address to show for a company or contact: the first address of its list (the
    /// primary one), skipping blanks. No address gives an empty text.
    /// </summary>
    public class PrimaryEmailConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case string email:
                    return email;
                case IEnumerable<string> emails:
                    return emails.FirstOrDefault(e => !string.IsNullOrWhiteSpace(e)) ?? string.Empty;
                case IEnumerable<Email> emails:
                    return emails.FirstOrDefault(e => !string.IsNullOrWhiteSpace(e?.EmailValue))?.EmailValue ?? string.Empty;
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
