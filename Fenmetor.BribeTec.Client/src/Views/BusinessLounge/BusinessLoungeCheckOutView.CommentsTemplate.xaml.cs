/*
 * Builds in code the template for one list row: a gray-bordered frame holding a two-row grid, with
 * a user label and a second label sharing the first row and a description label spanning the
 * second. Fonts and colours come from GetStaticResource, which prefers the view's own resources
 * and falls back to the application's. The labels bind to DisplayUser and Description on each
 * cell's bound item.
 */
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    public partial class BusinessLoungeCheckOutView
    {
        private object LoadDataTemplate()
        {
            var userLabel = new Label
            {
                Margin = new Thickness(0),
                AutomationId = "UserLabel",
                FontFamily = (string)GetStaticResource("CatamaranSemiBold"),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                TextColor = (Color)GetStaticResource("MainTextColor")
            };
            Grid.SetRow(userLabel, 0);
            Grid.SetColumn(userLabel, 0);
            userLabel.SetBinding(Label.TextProperty, "DisplayUser");

            var rightLabel = new Label
            {
                Margin = new Thickness(0),
                FontFamily = (string)GetStaticResource("CatamaranSemiBold"),
                FontSize = 12,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = (Color)GetStaticResource("MainTextColor")
            };
            Grid.SetRow(rightLabel, 0);
            Grid.SetColumn(rightLabel, 1);

            var descriptionLabel = new Label
            {
                Margin = new Thickness(0),
                AutomationId = "DescriptionLabel",
                FontSize = 13,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = (Color)GetStaticResource("MainTextColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(descriptionLabel, 1);
            // Spanning both columns gives the description the full width under the header row.
            Grid.SetColumnSpan(descriptionLabel, 2);
            descriptionLabel.SetBinding(Label.TextProperty, "Description");

            var grid = new Grid
            {
                Padding = new Thickness(12),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Column 1 fits the right label's content and column 0 takes all remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The header row fits its labels, and the description row absorbs any extra height.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            grid.Children.Add(userLabel);
            grid.Children.Add(rightLabel);
            grid.Children.Add(descriptionLabel);

            var frame = new Frame
            {
                Margin = new Thickness(0, 0, 0, 4),
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Gray,
                CornerRadius = 0f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = grid
            };

            var cell = new ViewCellTransparent
            {
                IsEnabled = true,
                View = frame
            };
            return cell;
        }

        private object GetStaticResource(string key)
        {
            // A key found in the view's own dictionary overrides an application-level resource
            // with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // This is reached when the view has no resource dictionary or its dictionary lacks the
            // key.
            return Application.Current.Resources[key];
        }
    }
}
