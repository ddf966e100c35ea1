/*
 * Builds in code the cell that a language picker list shows for each language. Each cell is a
 * transparent view cell holding a two-column grid: the language name on the left and a check icon
 * on the right. The icon is visible according to the page's selected language, passed through a
 * converter that also receives the cell itself.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class AddEditContactView : BaseContentPage, IView<AddContactViewModel>, IView<EditContactViewModel>
    {
        private object LoadDataTemplate()
        {
            var viewCell = new ViewCellTransparent();
            // Only fills in a StyleId if the new cell has none, so any StyleId it already carries
            // is kept.
            if (viewCell.StyleId == null)
                viewCell.StyleId = "LanguagePickerItemViewCell";

            // The star column takes all width the icon leaves, and the auto column is only as wide
            // as the icon.
            var grid = new Grid()
            {
                ColumnSpacing = 16,
                Padding = new Thickness(7, 7, 7, 7),
                Margin = new Thickness(0, 2, 0, 0),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,

                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                }
            };

            // The casts assume both static resources exist with these types. Tail truncation
            // shortens long names with an ellipsis instead of crowding the icon.
            var nameLabel = new Label
            {
                AutomationId = "LanguageName",
                FontFamily = (string)FindStaticResource("CatamaranSemiBold"),
                FontSize = 16,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindStaticResource("MainTextColor"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(nameLabel, 0);
            // Binds to the Name of whatever item is this cell's binding context.
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            grid.Children.Add(nameLabel);

            var checkIcon = new FontIcon
            {
                AutomationId = "LanguageIcon",
                FontSize = 16,
                HorizontalOptions = LayoutOptions.End,
                InputTransparent = true,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(checkIcon, 1);
            checkIcon.SetValue(FontIcon.IconProperty, "th-check-square");
            // The source is the named root view rather than the cell's own context, so the path
            // reaches the page view model's SelectedLanguage.
            checkIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Source = this.FindByName<object>("AddContactRootView"),
                Path = "BindingContext.SelectedLanguage",
                Converter = (IValueConverter)FindStaticResource("SelectedItemComparisonConverter"),
                ConverterParameter = viewCell
            });
            // A dynamic resource makes the icon colour follow later changes to "Primary".
            checkIcon.SetDynamicResource(Label.TextColorProperty, "Primary");
            grid.Children.Add(checkIcon);

            viewCell.View = grid;
            return viewCell;
        }
    }
}
