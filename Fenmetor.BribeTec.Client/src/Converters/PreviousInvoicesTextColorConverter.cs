/*
 * Colours a numeric amount red when it is negative and otherwise returns the binding parameter, so
 * the caller supplies the normal colour. The colour lookup uses IAppResourcesService, which the
 * parameterless constructor resolves from AppContainer.Container through a lifetime scope.
 */
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Common.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class PreviousInvoicesTextColorConverter : IValueConverter
    {
        private readonly IAppResourcesService _appResourcesService;

        [ExcludeFromCodeCoverage]
        public PreviousInvoicesTextColorConverter()
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _appResourcesService = scope.Resolve<IAppResourcesService>();
            }
        }

        public PreviousInvoicesTextColorConverter(IAppResourcesService appResourcesService)
        {
            _appResourcesService = appResourcesService;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value's text is parsed as a decimal using the current culture. For example,
            // "-12.50" gives StatusRed, while "0", "abc" or null give the parameter.
            if (value != null
                && decimal.TryParse(value.ToString(), out var number)
                && number < 0)
            {
                return _appResourcesService.GetResource<Color>("StatusRed");
            }

            return parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
