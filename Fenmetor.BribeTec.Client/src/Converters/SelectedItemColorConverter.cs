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
    /// <summary>
    /// Picks a text colour for a selectable item from a bool selection flag, using themed colours
    /// from IAppResourcesService. Unselected items get ItemTextColor. A selected item gets Primary
    /// when there is no parameter, or a category colour when a Label is passed as the parameter.
    /// The parameterless constructor resolves the service from AppContainer.Container in a lifetime
    /// scope.
    /// </summary>
    public class SelectedItemColorConverter : IValueConverter
    {
        private readonly IAppResourcesService _appResourcesService;

        [ExcludeFromCodeCoverage]
        public SelectedItemColorConverter()
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _appResourcesService = scope.Resolve<IAppResourcesService>();
            }
        }

        public SelectedItemColorConverter(IAppResourcesService appResourcesService)
        {
            _appResourcesService = appResourcesService;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isSelected)
            {
                if (!isSelected)
                {
                    return _appResourcesService.GetResource<Color>("ItemTextColor");
                }

                if (parameter == null)
                {
                    return _appResourcesService.GetResource<Color>("Primary");
                }

                // A selected item whose parameter is neither null nor a Label skips every branch,
                // so the bool itself is returned. All non-bool values are returned the same way.
                if (parameter is Label label)
                {
                    // A blank label text falls back to ItemTextColor instead of a category colour.
                    if (string.IsNullOrWhiteSpace(label.Text))
                    {
                        return _appResourcesService.GetResource<Color>("ItemTextColor");
                    }

                    return GetColorForCategory(label.Text);
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private Color GetColorForCategory(string categoryName)
        {
            // Enum.TryParse matches member names case-sensitively and also accepts numeric text.
            // Text that fails to parse becomes CategoryType.All, which, like any value outside the
            // three cases, gets PrimaryDefault. For example, "Customer" gives
            // CustomerCategoryColor, while "customer" gives PrimaryDefault.
            var parsedCategoryType = Enum.TryParse(categoryName.ToString(), out CategoryType categoryType);
            var target = parsedCategoryType ? categoryType : CategoryType.All;

            switch (target)
            {
                case CategoryType.Personal:
                    return _appResourcesService.GetResource<Color>("PersonalCategoryColor");

                case CategoryType.Customer:
                    return _appResourcesService.GetResource<Color>("CustomerCategoryColor");

                case CategoryType.Centre:
                    return _appResourcesService.GetResource<Color>("CentreCategoryColor");

                default:
                    return _appResourcesService.GetResource<Color>("PrimaryDefault");
            }
        }
    }
}
