/*
 * Builds the row template for the country picker list. Each row is a transparent view cell holding
 * a two-column grid with the country's name and a check icon that shows only for the country
 * currently selected on the page. Font and colour values are looked up first in the page's own
 * resources, then in the application's.
 */
using Fenmetor.BribeTec.Client.Core;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class AddEditCompanyView : BaseContentPage, IView<AddCompanyViewModel>, IView<EditCompanyViewModel>
    {
        #region country picker

        private DataTemplate CreateCountryPickerItemTemplate()
        {
            // The factory runs once for each row the list creates, so every row gets its own cell
            // and controls, and the icon binding below can capture that row's cell.
            return new DataTemplate(() =>
            {
                var countryPickerItemViewCell = new ViewCellTransparent
                {
                    StyleId = "CountryPickerItemViewCell"
                };

                var grid = new Grid
                {
                    Margin = new Thickness(0, 2, 0, 0),
                    Padding = new Thickness(7),
                    BackgroundColor = Color.White,
                    ColumnSpacing = 16,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The name column takes whatever width is left and the icon column sizes to its
                // content, so a long name is cut off at the tail instead of pushing the icon out
                // of view.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var countryName = new Label
                {
                    AutomationId = "CountryName",
                    FontFamily = (string)FindStaticResource("CatamaranSemiBold"),
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindStaticResource("MainTextColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(countryName, 0);
                countryName.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(countryName);

                var countryIcon = new FontIcon
                {
                    AutomationId = "CountryIcon",
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.End,
                    InputTransparent = true,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(countryIcon, 1);
                countryIcon.SetValue(FontIcon.IconProperty, "th-check-square");
                // The source is the page, not the row, so the path reads Country from the page's
                // view model. The row's own cell goes in as the converter parameter, which lets
                // the converter compare the selected country with that row.
                countryIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                    "BindingContext.Country",
                    converter: (IValueConverter)FindStaticResource("SelectedItemComparisonConverter"),
                    converterParameter: countryPickerItemViewCell,
                    source: this));
                // A dynamic resource, so the icon colour follows later changes to the "Primary"
                // entry.
                countryIcon.SetDynamicResource(Label.TextColorProperty, "Primary");
                grid.Children.Add(countryIcon);

                countryPickerItemViewCell.View = grid;
                return countryPickerItemViewCell;
            });
        }

        /// <summary>
        /// Page resources take priority. The application dictionary is consulted only when the page
        /// has no dictionary or lacks the key.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Xamarin.Forms.Application.Current.Resources[key];
        }

        #endregion
    }
}
