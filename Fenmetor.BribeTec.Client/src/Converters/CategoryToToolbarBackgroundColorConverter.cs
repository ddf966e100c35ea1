/*
 * Supplies the toolbar background colour for a CategoryType or its text form, resolving colours
 * through IAppResourcesService. Only Customer maps to CustomerCategoryToolbarBackgroundColor.
 * Every other path returns CentreCategoryToolbarBackgroundColor, including null input, unparseable
 * text and the explicit Personal, Centre and day-pass cases.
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
    public class CategoryToToolbarBackgroundColorConverter : IValueConverter
    {
        private readonly IAppResourcesService _appResourcesService;

        [ExcludeFromCodeCoverage]
        public CategoryToToolbarBackgroundColorConverter()
        {
            // The lifetime scope is disposed as soon as the constructor ends, and the converter
            // keeps the resolved service afterwards.
            using (var lifetimeScope = AppContainer.Container.BeginLifetimeScope())
            {
                _appResourcesService = lifetimeScope.Resolve<IAppResourcesService>();
            }
        }

        public CategoryToToolbarBackgroundColorConverter(IAppResourcesService appResourcesService)
        {
            _appResourcesService = appResourcesService;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return _appResourcesService.GetResource<Color>("CentreCategoryToolbarBackgroundColor");
            }
            
            var category = value is CategoryType ? (CategoryType) value : default(CategoryType);
            // A non-enum value is parsed from its text against CategoryType. For example, "Centre"
            // succeeds and reaches the Centre case, while "foo" fails and becomes Unknown.
            if (value is CategoryType == false && Enum.TryParse(value.ToString(), out category) == false)
            {
                category = CategoryType.Unknown;
            }

            // Each listed category has its own case even where it returns the default key.
            // Changing one category's toolbar colour therefore needs only that case's key edited.
            switch (category)
            {
                case CategoryType.Personal:
                    return _appResourcesService.GetResource<Color>("CentreCategoryToolbarBackgroundColor");
                case CategoryType.Customer:
                    return _appResourcesService.GetResource<Color>("CustomerCategoryToolbarBackgroundColor");
                case CategoryType.Centre:
                    return _appResourcesService.GetResource<Color>("CentreCategoryToolbarBackgroundColor");
                case CategoryType.DayPassProduct:
                    return _appResourcesService.GetResource<Color>("CentreCategoryToolbarBackgroundColor");
                case CategoryType.LegacyDayPassProduct:
                    return _appResourcesService.GetResource<Color>("CentreCategoryToolbarBackgroundColor");
                default:
                    return _appResourcesService.GetResource<Color>("CentreCategoryToolbarBackgroundColor");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack returns null, so the toolbar colour is display-only.
            return null;
        }
    }
}
