/*
 * Picks the context-line colour for a category. Customer gets the customer line colour. Every
 * other input, including null and text that does not parse as a CategoryType, gets the centre line
 * colour.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class CategoryToLineBackgroundColorConverter 
    {
        private readonly IAppResourcesService _appResourcesService;

        [ExcludeFromCodeCoverage]
        public CategoryToLineBackgroundColorConverter()
        {
            // The lifetime scope is disposed right after resolving; the converter keeps only the
            // service reference.
            using (var lifetimeScope = AppContainer.Container.BeginLifetimeScope())
            {
                _appResourcesService = lifetimeScope.Resolve<IAppResourcesService>();
            }
        }

        public CategoryToLineBackgroundColorConverter(IAppResourcesService appResourcesService)
        {
            _appResourcesService = appResourcesService;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return _appResourcesService.GetResource<Color>("CentreContextLineColor");
            }

            var category = value is CategoryType ? (CategoryType) value : default(CategoryType);
            // Strings are parsed as CategoryType names, so "Customer" is treated like the enum
            // value. A failed parse becomes Unknown.
            if (value is CategoryType == false && Enum.TryParse(value.ToString(), out category) == false)
            {
                category = CategoryType.Unknown;
            }

            // Only Customer differs; all remaining categories, Unknown included, share the centre
            // colour.
            switch (category)
            {
                case CategoryType.Customer:
                    return _appResourcesService.GetResource<Color>("CustomerContextLineColor");
                default:
                    return _appResourcesService.GetResource<Color>("CentreContextLineColor");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back returns null.
            return null;
        }
    }
}
