/*
 * Maps an employee status code string to a themed colour for one-way bindings, looking each colour
 * up by resource key through IAppResourcesService. The parameterless constructor resolves that
 * service itself from AppContainer.Container inside a lifetime scope, while the other constructor
 * takes it directly.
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
    public class EmployeeStatusToColorConverter: IValueConverter
    {
        private readonly IAppResourcesService _appResourcesService;

        [ExcludeFromCodeCoverage]
        public EmployeeStatusToColorConverter()
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _appResourcesService = scope.Resolve<IAppResourcesService>();
            }
        }

        public EmployeeStatusToColorConverter(IAppResourcesService appResourcesService)
        {
            _appResourcesService = appResourcesService;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return _appResourcesService.GetResource<Color>("StatusGray");

            // The value must be null or a string, because the direct cast throws
            // InvalidCastException for any other type. Matching is exact and case-sensitive, so
            // "work" falls through to gray.
            switch ((string)value)
            {
                case "WORK":
                    return _appResourcesService.GetResource<Color>("StatusGreen");

                case "SICK":
                    return _appResourcesService.GetResource<Color>("StatusRed");

                case "LEAVE":
                    return _appResourcesService.GetResource<Color>("StatusYellow");

                default:
                    return _appResourcesService.GetResource<Color>("StatusGray");
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is provided.
            throw new NotSupportedException();
        }
    }
}
