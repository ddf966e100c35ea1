/*
 * Wraps an HTML fragment in an HtmlWebViewSource for a WebView and appends a stylesheet. It sets
 * BaseUrl from IBaseAssetsUrl so that relative resources such as the font file resolve against it.
 * The parameterless constructor resolves IBaseAssetsUrl directly from AppContainer.Container, and
 * the other takes it as given.
 */
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Common.Util;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class HtmlToWebViewSourceConverter : IValueConverter
    {
        private readonly IBaseAssetsUrl _baseAssetsUrl;

        public HtmlToWebViewSourceConverter()
        {
            _baseAssetsUrl = AppContainer.Container.Resolve<IBaseAssetsUrl>();
        }

        public HtmlToWebViewSourceConverter(IBaseAssetsUrl baseAssetsUrl)
        {
            _baseAssetsUrl = baseAssetsUrl;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var html = new HtmlWebViewSource();

            if (!string.IsNullOrEmpty(value?.ToString()))
            {
                // On iOS a viewport meta tag is prepended so the page fits the device width at a
                // scale of 1.
                if (Device.RuntimePlatform == "iOS")
                {
                    value = "<meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/>" + value?.ToString();
                }

                // The appended style loads Catamaran-Regular from a path relative to BaseUrl and
                // applies it to paragraphs, with arial as fallback. It also caps images at the
                // view width.
                html.Html = value + @"<style type='text/css'>
                @font-face {
                font-family: Catamaran-Regular !important;
                src: url('Catamaran-Regular.ttf')}
                p {
                font-family: Catamaran-Regular, arial !important; }
                img { max-width:100%;height:auto;width:auto}
                </style>";
            }
            else if (Device.RuntimePlatform == "UWP")
            {
                html.Html = string.Empty;
            }

            html.BaseUrl = _baseAssetsUrl.Get();

            return html;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
