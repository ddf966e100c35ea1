/*
 * Turns an avatar URL into an image source. A non-empty string that parses as an absolute URI
 * becomes a UriImageSource cached for one day, and anything else shows the bundled default avatar
 * file.
 */
using System;
using System.Globalization;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class UrlToImageSourceConverter : IValueConverter
    {
        private const string DefaultImageSource = "defaultavatar.png";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var avatarUrl = value as string;

            if (avatarUrl != null && !string.IsNullOrEmpty(avatarUrl))
            {
                try
                {
                    return new UriImageSource
                    {
                        Uri = new Uri(avatarUrl),
                        CachingEnabled = true,
                        CacheValidity = TimeSpan.FromDays(1),
                    };
                }
                catch (UriFormatException e)
                {
                    // A malformed URL is reported to telemetry and then falls through to the
                    // default image.
                    Telemetry.TrackError(e);
                }
            }

            return ImageSource.FromFile(DefaultImageSource);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects a UriImageSource and returns its absolute URI string, or null when the value
            // is null.
            return value != null ? ((UriImageSource) value).Uri.AbsoluteUri : null;
        }
    }
}
