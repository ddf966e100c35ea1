/*
 * Colours a checkbox from its boolean state: true gives the Primary resource colour and false
 * gives SubTextColor, both fetched from IAppResourcesService.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class CheckboxColorConverter : IValueConverter
    {
        private readonly IAppResourcesService _appResourcesService;
        
        [ExcludeFromCodeCoverage]
        public CheckboxColorConverter()
        {
            // Resolution happens in a throwaway lifetime scope, so AppContainer.Container must be
            // built before XAML instantiates this converter.
            using (var lifetimeScope = AppContainer.Container.BeginLifetimeScope())
            {
                _appResourcesService = lifetimeScope.Resolve<IAppResourcesService>();
            }
        }
        
        public CheckboxColorConverter(IAppResourcesService appResourcesService)
        {
            _appResourcesService = appResourcesService;
        }
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not bool, null included, are returned unchanged rather than mapped
            // to a colour.
            return value is bool
                ? ((bool) value 
                    ? _appResourcesService.GetResource<Color>("Primary") 
                    : _appResourcesService.GetResource<Color>("SubTextColor")) 
                : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; ConvertBack throws.
            throw new NotSupportedException();
        }
    }
}
