/*
 * Builds in code the cell template for the company's contact list. Each cell is a white stack
 * holding a two-row grid followed by a separator. The icon fills the first column across both
 * rows, and the name and email are stacked in the middle column. The bindings take their values
 * from each row's item, and the styles and converter are looked up through FindResource.
 */
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class AddEditCompanyView : BaseContentPage, IView<AddCompanyViewModel>, IView<EditCompanyViewModel>
    {
        private object LoadDataTemplate()
        {
            // The height of 62 is two more than the grid's HeightRequest of 60, which leaves room
            // below the grid for the separator.
            var contactCell = new ViewCell
            {
                Height = 62
            };
            var contactLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0
            };
            // The columns are a fixed 30-wide icon column, a star column that takes the remaining
            // width for text, and an auto column sized to its content. The two star rows split the
            // 60 height evenly, 30 each.
            var contactGrid = new Grid
            {
                Padding = new Thickness(16, 0),
                ColumnSpacing = 16,
                HeightRequest = 60,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(30) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var IsPrimaryContactLabel =
                new FontIcon()
                {
                    AutomationId = "PrimaryContactIcon"
                };
            Grid.SetRow(IsPrimaryContactLabel, 0);
            // Spanning both rows gives the icon the cell's full 60 height beside the two text
            // lines.
            Grid.SetRowSpan(IsPrimaryContactLabel, 2);
            Grid.SetColumn(IsPrimaryContactLabel, 0);
            // The converter maps the item's IsPrimary value to the icon that is shown.
            IsPrimaryContactLabel.SetBinding(FontIcon.IconProperty, new Binding("IsPrimary",
                converter: (IValueConverter)FindResource("ContactTypeToIconConverter")));
            IsPrimaryContactLabel.Style = (Style)FindResource("ListItemIcon");
            contactGrid.Children.Add(IsPrimaryContactLabel);

            var ContactNameLabel =
                new Label()
                {
                    AutomationId = "ContactName",
                    Style = (Style)FindResource("ListItemTitle")
                };
            // The name takes row 0 and the email takes row 1 of the same middle column, so they
            // stack as title and subtitle.
            Grid.SetRow(ContactNameLabel, 0);
            Grid.SetColumn(ContactNameLabel, 1);
            ContactNameLabel.SetBinding(Label.TextProperty, new Binding("FullName"));
            contactGrid.Children.Add(ContactNameLabel);

            var ContactEmailLabel =
                new Label()
                {
                    AutomationId = "ContactEmailLabel",
                    Style = (Style)FindResource("ListItemDecription")
                };
            Grid.SetRow(ContactEmailLabel, 1);
            Grid.SetColumn(ContactEmailLabel, 1);
            ContactEmailLabel.SetBinding(Label.TextProperty, new Binding("Email"));
            contactGrid.Children.Add(ContactEmailLabel);

            contactLayout.Children.Add(contactGrid);
            // The separator is added after the grid, so it sits below each row's content.
            contactLayout.Children.Add(
                new BoxView()
                {
                    Style = (Style)FindResource("Separator")
                });
            contactCell.View = contactLayout;
            return contactCell;
        }
    }
}
