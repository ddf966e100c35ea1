using System;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Extensions
{
    /// <summary>
    /// XAML access to the app's display format of a type: {extensions:FormatSource Type={x:Type
    /// system:DateTime}} gives the date format ("dd-MMM-yyyy").
    /// </summary>
    [AcceptEmptyServiceProvider]
    public class FormatSourceExtension : IMarkupExtension<string>
    {
        public Type Type { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (Type == null)
            {
                return null;
            }

            // The app sets the shared factory when it starts; before that the formats come from a
            // factory of its own.
            var factory = FormatSourceFactoryProvider.Factory ?? new FormatSourceFactory();
            return factory.GetFormatSource(Type).GetFormat();
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
