/*
 * Chooses a category colour resource for a CategoryType, accepting either the enum itself or its
 * text form. Personal and Customer each have their own colour. Centre and both day-pass product
 * kinds share the centre colour. Null, unparseable text and other categories use PrimaryDefault.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Converters
{
    public class CategoryToColorConverter : IValueConverter
    {
        private readonly IAppResourcesService _appResourcesService;

        [ExcludeFromCodeCoverage]
        public CategoryToColorConverter()
        {
            // The service is resolved inside a short-lived lifetime scope that is disposed when
            // the constructor ends; only the resolved reference is kept.
            using (var lifetimeScope = AppContainer.Container.BeginLifetimeScope())
            {
                _appResourcesService = lifetimeScope.Resolve<IAppResourcesService>();
            }
        }

        public CategoryToColorConverter(IAppResourcesService appResourcesService)
        {
            _appResourcesService = appResourcesService;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return _appResourcesService.GetResource<Color>("PrimaryDefault");
            }

            var category = value is CategoryType ? (CategoryType) value : default(CategoryType);
            // A non-enum value is parsed from its text by member name or number, so "Customer"
            // maps like CategoryType.Customer. Text that matches nothing becomes Unknown and
            // reaches the default branch.
            if (value is CategoryType == false && Enum.TryParse(value.ToString(), out category) == false)
            {
                category = CategoryType.Unknown;
            }

            switch (category)
            {
                case CategoryType.Personal:
                    return _appResourcesService.GetResource<Color>("PersonalCategoryColor");
                case CategoryType.Customer:
                    return _appResourcesService.GetResource<Color>("CustomerCategoryColor");
                case CategoryType.Centre:
                    return _appResourcesService.GetResource<Color>("CentreCategoryColor");
                // Both day-pass kinds deliberately reuse the centre key rather than having their
                // own resource.
                case CategoryType.DayPassProduct:
                    return _appResourcesService.GetResource<Color>("CentreCategoryColor");
                case CategoryType.LegacyDayPassProduct:
                    return _appResourcesService.GetResource<Color>("CentreCategoryColor");
                default:
                    return _appResourcesService.GetResource<Color>("PrimaryDefault");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back yields null instead of throwing.
            return null;
        }
    }
}
