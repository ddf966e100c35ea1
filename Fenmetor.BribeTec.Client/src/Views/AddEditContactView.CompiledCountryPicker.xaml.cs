/*
 * Builds in code the row shown for each entry of a country picker: a transparent view cell holding
 * a two-column grid, with the item's Name on the left and a check icon on the right. FindResource
 * resolves static resources from the elements in parentValues, then from the application.
 * FindReference locates the page root through those elements' name scopes. The icon's visibility
 * is bound to the root's BindingContext.SelectedCountyRegion through a converter that also
 * receives this cell.
 */
using System.Collections.Generic;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class AddEditContactView : global::Fenmetor.BribeTec.Client.Views.Pages.BaseContentPage
    {
        private sealed partial class CountryPickerItemTemplate
        {
            /// <summary>
            /// Each call builds a new cell with its own name scope, so rows never share elements.
            /// With parentValues null, resources come only from the application and the binding
            /// source is null.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCellTransparent();
                var nameScope = new NameScope();
                NameScope.SetNameScope(cell, nameScope);
                ((INameScope)nameScope).RegisterName("CountryPickerItemViewCell", cell);
                // StyleId is only filled in when unset, and then with the same name the cell was
                // registered under.
                if (cell.StyleId == null) cell.StyleId = "CountryPickerItemViewCell";

                var grid = new Grid
                {
                    Margin = new Thickness(0, 2, 0, 0),
                    Padding = new Thickness(7),
                    BackgroundColor = Color.White,
                    ColumnSpacing = 16,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                // The star column takes the width the icon's auto column leaves, so long names are
                // truncated at the tail instead of pushing the icon out.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var nameLabel = new Label
                {
                    AutomationId = "ContryRegionName",
                    FontFamily = (string)FindResource("CatamaranSemiBold"),
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("MainTextColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var selectedIcon = new FontIcon
                {
                    AutomationId = "CountryIcon",
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.End,
                    InputTransparent = true,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(selectedIcon, 1);
                selectedIcon.SetValue(FontIcon.IconProperty, "th-check-square");
                // The cell is the converter parameter, so the converter can compare the root's
                // selected value with this particular row.
                selectedIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                    "BindingContext.SelectedCountyRegion",
                    converter: (IValueConverter)FindResource("SelectedItemComparisonConverter"),
                    converterParameter: cell,
                    source: FindReference("AddContactRootView")));
                // A dynamic resource follows later changes to "Primary", unlike the FindResource
                // values, which are read once per cell.
                selectedIcon.SetDynamicResource(Label.TextColorProperty, "Primary");
                grid.Children.Add(selectedIcon);

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// The first parent whose own Resources hold the key wins. A key found nowhere throws
            /// KeyNotFoundException, failing the whole template load.
            /// </summary>
            private object FindResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                            return value;
                    }
                }

                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                    return applicationValue;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Returns the first non-null match while scanning parents in order, or null if no
            /// parent's name scope knows the name.
            /// </summary>
            private object FindReference(string name)
            {
                if (parentValues == null)
                    return null;

                foreach (var parent in parentValues)
                {
                    if (parent is BindableObject bindable)
                    {
                        var found = NameScope.GetNameScope(bindable)?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                return null;
            }
        }
    }
}
