/*
 * Builds the row template for the upcoming-bill category list: a white grid that shows a category
 * icon, the category title, its formatted total and a narrow empty last column. Each row binds to
 * its item's CategoryId, CategoryTitle and FormattedTotalAmount, and takes fonts and colors from
 * the page's resources.
 */
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
	public partial class UpcommingBillView : BaseContentPage, IView<UpcommingBillViewModel>
	{

        /// <summary>
        /// The returned template runs its factory each time a row is created, so every row gets its
        /// own controls and does its own resource lookups.
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                // The Auto columns size to the icon and the total, and the Star column takes what
                // is left, so a long title is the part that gets cut.
                Grid grid = new Grid()
                {
                    Padding = new Thickness(16, 12),
                    BackgroundColor = Color.White,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = new GridLength(15) },
                    },
                    ColumnSpacing = 16,
                };
                //Icon
                FontIcon icon = new FontIcon()
                {
                    FontSize = 28,
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetColumn(icon, 0);
                // The converter turns the bound CategoryId into the icon to show, so the glyph
                // follows each item's category.
                icon.SetBinding(FontIcon.IconProperty, new Binding("CategoryId",
                    converter: (IValueConverter)FindResource("CategoryToIconConverter")));
                // A dynamic resource keeps the icon color in step if "Primary" changes later; the
                // other colors are read once when the row is built.
                icon.SetDynamicResource(Label.TextColorProperty, "Primary");
                grid.Children.Add(icon);
                //CategoryName
                Label catName = new Label()
                {
                    AutomationId = "CategoryTitle",
                    FontFamily = (string)FindResource("CatamaranSemiBold"),
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("MainTextColor"),
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetColumn(catName, 1);
                catName.SetBinding(Label.TextProperty, new Binding("CategoryTitle"));
                grid.Children.Add(catName);
                //Total Amount
                Label totalAmount = new Label()
                {
                    AutomationId = "CategoryTotalAmount",
                    FontFamily = (string)FindResource("CatamaranSemiBold"),
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = (Color)FindResource("MainTextColor"),
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetColumn(totalAmount, 2);
                // The total binds to the item's already formatted text, so no formatting happens
                // here.
                totalAmount.SetBinding(Label.TextProperty, new Binding("FormattedTotalAmount"));
                grid.Children.Add(totalAmount);
                //ExpandButton
                Label expandButton = new Label();
                // The last column is a fixed 15 units wide and holds an empty label.
                Grid.SetColumn(expandButton, 3);
                grid.Children.Add(expandButton);

                return grid;
            });
        }
    }
}
