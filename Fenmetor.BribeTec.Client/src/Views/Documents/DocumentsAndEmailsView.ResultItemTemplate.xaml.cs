using Fenmetor.BribeTec.Client.Core.ViewModels.Documents;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;


namespace Fenmetor.BribeTec.Client.Views.Documents
{
    public partial class DocumentsAndEmailsView : BaseContentPage, IView<DocumentsAndEmailsViewModel>
    {
        /// <summary>
        /// Builds the list cell that shows a single document.
        /// </summary>
        private ViewCell LoadResultItemTemplate()
        {
            // Column 0 holds the selection box, column 1 the 30-wide type icon, and column 2 the
            // name over the date. The two rows are equal.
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
            resultItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            resultItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            resultItemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            resultItemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var selectionIcon = new FontIcon
            {
                FontSize = 20,
                Icon = "th-square",
                TextColor = (Color)FindStaticResource("SubTextColor"),
                VerticalOptions = LayoutOptions.Center
            };
            // Both icons span both rows, so they stay centred on the whole cell.
            Grid.SetRow(selectionIcon, 0);
            Grid.SetRowSpan(selectionIcon, 2);
            Grid.SetColumn(selectionIcon, 0);
            var selectedTrigger = new DataTrigger(typeof(FontIcon))
            {
                Binding = new Binding("IsSelected"),
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter { Property = FontIcon.IconProperty, Value = "th-check-square" });
            // A DynamicResource, so the checked box follows later changes to "Primary".
            selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Primary") });
            selectionIcon.Triggers.Add(selectedTrigger);
            resultItemGrid.Children.Add(selectionIcon);

            var typeIcon = new FontIcon
            {
                FontSize = 30,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(typeIcon, 0);
            Grid.SetRowSpan(typeIcon, 2);
            Grid.SetColumn(typeIcon, 1);
            // The icon glyph comes from CategoryId through the converter. This column shows
            // nothing when the converter returns none.
            typeIcon.SetBinding(FontIcon.IconProperty, new Binding("CategoryId", converter: (IValueConverter)FindStaticResource("DocumentTypeToIconConverter")));
            typeIcon.SetDynamicResource(Label.TextColorProperty, "Primary");
            resultItemGrid.Children.Add(typeIcon);

            // The name sits at the bottom of the top row, with a -4 margin, and the date at the
            // top of the bottom row, so the two lines meet mid-cell.
            var nameLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, -4),
                AutomationId = "Name",
                FontFamily = (string)FindStaticResource("CatamaranSemiBold"),
                FontSize = 16,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindStaticResource("MainTextColor"),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 2);
            nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
            resultItemGrid.Children.Add(nameLabel);

            var createDateLabel = new Label
            {
                AutomationId = "CreateDate",
                FontFamily = (string)FindStaticResource("CatamaranMedium"),
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindStaticResource("SubTextColor"),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(createDateLabel, 1);
            Grid.SetColumn(createDateLabel, 2);
            createDateLabel.SetBinding(Label.TextProperty, new Binding("CreateDate",
                converter: (IValueConverter)FindStaticResource("DateTimeToLocalFormattedConverter"),
                converterParameter: DateTimeFormats.DateAndTime));
            resultItemGrid.Children.Add(createDateLabel);

            // The fixed 62 height applies when the list does not size rows unevenly.
            var resultItemCell = new ViewCellTransparent
            {
                Height = 62,
                IsEnabled = true,
                View = resultItemGrid
            };
            return resultItemCell;
        }

        /// <summary>
        /// Page resources win over application resources. A key missing from both makes the
        /// application lookup throw.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
