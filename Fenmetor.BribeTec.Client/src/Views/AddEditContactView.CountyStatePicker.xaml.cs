/*
 * Builds the row template for a county/state picker list, where each row shows a bound state name
 * and a check icon that appears only for the selected entry. The check icon's visibility binds to
 * the selection on the page's root view, and a converter compares it with the row's own cell.
 * Styling values come from `FindStaticResource`, which looks in the page's resources first and
 * then in the application's.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using System;

using System;
using System.Runtime.CompilerServices;
using Autofac;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Utils;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common.Extensions;
using Rg.Plugins.Popup.Common;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views
{
    /// <summary>
    /// Interaction logic for AddEditContactView.xaml
    /// </summary>
    public partial class AddEditContactView : BaseContentPage, IView<AddContactViewModel>, IDisposableExtended, IDisposable, IView<EditContactViewModel>
    {
        private DataTemplate CreateCountyStatePickerItemTemplate()
        {
            // The factory runs once per rendered row, so each row gets its own cell, grid, label,
            // icon and bindings rather than shared instances.
            return new DataTemplate(() =>
            {
                var countyStatePickerItemViewCell = new ViewCellTransparent();
                countyStatePickerItemViewCell.StyleId = "CountyStatePickerItemViewCell";

                var grid = new Grid
                {
                    Margin = new Thickness(0, 2, 0, 0),
                    Padding = new Thickness(7),
                    BackgroundColor = Color.White,
                    ColumnSpacing = 16,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The star column takes all width the icon column leaves over, so a long state
                // name is tail-truncated instead of pushing the icon off the row.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var stateNameLabel = new Label
                {
                    AutomationId = "StateName",
                    FontFamily = (string)FindStaticResource("CatamaranSemiBold"),
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindStaticResource("MainTextColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(stateNameLabel, 0);
                // This path is resolved against the row's binding context, which is the list item
                // for that row.
                stateNameLabel.SetBinding(Label.TextProperty, "StateName");
                grid.Children.Add(stateNameLabel);

                var stateIcon = new FontIcon
                {
                    AutomationId = "StateIcon",
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.End,
                    InputTransparent = true,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(stateIcon, 1);
                stateIcon.SetValue(FontIcon.IconProperty, "th-check-square");
                // The source is the root view, so the path reads that view's binding context and
                // not the row item; passing the cell as converter parameter lets the converter
                // relate the selected value to this particular row.
                stateIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                    "BindingContext.SelectedCountyStateProvince",
                    converter: (IValueConverter)FindStaticResource("SelectedItemComparisonConverter"),
                    converterParameter: countyStatePickerItemViewCell,
                    source: AddContactRootView));
                // A dynamic resource, unlike the static lookups above, keeps the icon colour in
                // step if the "Primary" resource is replaced at runtime.
                stateIcon.SetDynamicResource(Label.TextColorProperty, "Primary");
                grid.Children.Add(stateIcon);

                countyStatePickerItemViewCell.View = grid;
                return countyStatePickerItemViewCell;
            });
        }

        private object FindStaticResource(string key)
        {
            // Page-level resources take precedence; callers cast the result directly, so a value
            // of the wrong type under a key throws at the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
