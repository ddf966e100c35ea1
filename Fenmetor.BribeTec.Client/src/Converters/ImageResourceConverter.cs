using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    /// <summary>
    /// The bundled image for a document from its file name: a stored e-mail (.eml) gets the e-mail
    /// image, any other document the PDF image (it opens in the device viewer).
    /// </summary>
    public class ImageResourceConverter : IValueConverter
    {
        private const string EmailExtension = ".eml";
        private const string EmailImageSource = "email.png";
        private const string DocumentImageSource = "pdf.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isEmail = string.Equals(Path.GetExtension(value as string), EmailExtension, StringComparison.OrdinalIgnoreCase);
            return ImageSource.FromFile(isEmail ? EmailImageSource : DocumentImageSource);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
