/*
 * Builds, in code, the list cell that shows one booking item: a white grid holding a selection
 * icon, a display name and an email address. The icon and both labels bind to properties of the
 * item the cell receives as its binding context. Colours and fonts come from GetStaticResource,
 * which prefers this page's resources over the application's.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views
{
    public partial class BookingDetailsView : BaseContentPage, IView<BookingDetailsViewModel>
    {
        ViewCellTransparent CreateBookingItemCell()
        {
            // The 2-unit top margin leaves a strip between consecutive cells. The fixed 62-unit
            // cell height is split between the two star rows.
            var resultItemGrid = new Grid
            {
                StyleId = "ResultItemGrid",
                Margin = new Thickness(0, 2, 0, 0),
                Padding = new Thickness(16, 0),
                BackgroundColor = Color.White,
                ColumnSpacing = 16,
                RowSpacing = 0
            };
            resultItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            resultItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            resultItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            resultItemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            resultItemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // The icon spans both rows of the first column, which it shares with both labels, and
            // starts hidden.
            var selectionIcon = new FontIcon();
            Grid.SetRow(selectionIcon, 0);
            Grid.SetRowSpan(selectionIcon, 2);
            Grid.SetColumn(selectionIcon, 0);
            selectionIcon.FontSize = 20;
            selectionIcon.SetValue(FontIcon.IconProperty, "th-square");
            selectionIcon.IsVisible = false;
            selectionIcon.TextColor = GetStaticResource<Color>("SubTextColor");
            selectionIcon.VerticalOptions = LayoutOptions.Center;

            // While the bound IsSelected matches "True", the trigger swaps the empty-square glyph
            // for the checked one and recolours it with the Primary resource. When the value stops
            // matching, the setters' changes are undone.
            var selectedTrigger = new DataTrigger(typeof(FontIcon))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter { Property = FontIcon.IconProperty, Value = "th-check-square" });
            selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = GetStaticResource<object>("Primary") });
            selectionIcon.Triggers.Add(selectedTrigger);
            resultItemGrid.Children.Add(selectionIcon);

            var displayNameLabel = new Label();
            Grid.SetRow(displayNameLabel, 0);
            Grid.SetColumn(displayNameLabel, 0);
            // The negative bottom margin pulls the name towards the email line in the row below.
            displayNameLabel.Margin = new Thickness(0, 0, 0, -4);
            displayNameLabel.AutomationId = "DisplayNameLabel";
            displayNameLabel.FontFamily = GetStaticResource<string>("CatamaranSemiBold");
            displayNameLabel.FontSize = 16;
            displayNameLabel.HorizontalOptions = LayoutOptions.Start;
            displayNameLabel.LineBreakMode = LineBreakMode.TailTruncation;
            displayNameLabel.SetBinding(Label.TextProperty, "DisplayName");
            displayNameLabel.TextColor = GetStaticResource<Color>("MainTextColor");
            displayNameLabel.VerticalOptions = LayoutOptions.End;
            resultItemGrid.Children.Add(displayNameLabel);

            var emailLabel = new Label();
            Grid.SetRow(emailLabel, 1);
            Grid.SetColumn(emailLabel, 0);
            emailLabel.AutomationId = "EmailLabel";
            emailLabel.FontFamily = GetStaticResource<string>("CatamaranMedium");
            emailLabel.FontSize = 13;
            emailLabel.HorizontalOptions = LayoutOptions.Start;
            emailLabel.LineBreakMode = LineBreakMode.TailTruncation;
            // Nested path: shows the EmailValue of the item's Email property.
            emailLabel.SetBinding(Label.TextProperty, "Email.EmailValue");
            emailLabel.TextColor = GetStaticResource<Color>("SubTextColor");
            emailLabel.VerticalOptions = LayoutOptions.Start;
            resultItemGrid.Children.Add(emailLabel);

            return new ViewCellTransparent { Height = 62, IsEnabled = true, View = resultItemGrid };
        }

        /// <summary>
        /// Looks up key in the page's own Resources first, then in the application's. The
        /// application indexer throws when the key is absent, and the cast throws if the stored
        /// value is not a T.
        /// </summary>
        T GetStaticResource<T>(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;

            return (T)Application.Current.Resources[key];
        }
    }
}
