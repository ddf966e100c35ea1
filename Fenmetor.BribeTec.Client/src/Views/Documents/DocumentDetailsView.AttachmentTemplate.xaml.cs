/*
 * Builds the row template for the attachment list on the document details page in code, along with
 * the resource lookup that the template relies on. Each row shows a file icon, the attachment's
 * file name and description, and an arrow, laid out in a three-column grid. The labels bind to
 * DocumentAttachment properties on the row's data item. Fonts and label colours are read once
 * through FindResource, which checks the page before the application, while the two icon colours
 * use dynamic resources and follow later changes to their keys.
 */
namespace Fenmetor.BribeTec.Client.Views.Documents
{
    using Autofac;
    using Client.Core.ViewModels.Documents;
    using Common;
    using Common.Data;
    using Common.Util;
    using CustomControls;
    using Diagnostics;
    using Pages;
    using Resources;
    using Xamarin.Forms;

    /// <summary>
    /// A page showing the historical details of a document from an open document list
    /// </summary>
    /// <seealso cref="Client.Views.Pages.BaseContentPage" />
    /// <seealso cref="Common.IView{TViewModel}" />
    /// <seealso cref="Common.IDisposableExtended" />
    public partial class DocumentDetailsView : BaseContentPage, IView<DocumentDetailsViewModel>, IDisposableExtended
    {
        #region Templates

        /// <summary>
        /// Creates the template of a single attachment row: a file icon, the file name,
        /// the description and a context arrow.
        /// </summary>
        /// <returns>The attachment row template.</returns>
        private DataTemplate CreateAttachmentTemplate()
        {
            // The factory runs for every row the list realizes, so each row gets its own cell and
            // controls, and FindResource is called again for each one.
            return new DataTemplate(() =>
            {
                var cell = new ViewCellTransparent
                {
                    Height = 62d,
                    IsEnabled = true
                };

                var grid = new Grid
                {
                    StyleId = "ResultItemGrid",
                    Margin = new Thickness(0d, 3d, 0d, 0d),
                    Padding = new Thickness(16d, 0d),
                    BackgroundColor = Color.White,
                    ColumnSpacing = 16d,
                    RowSpacing = 0d
                };
                // The outer columns size to the icons and the middle one takes the remaining
                // width, so long names get tail-truncated instead of pushing the arrow out of the
                // row.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // Two equal star rows split the cell's height. The name hugs the bottom of the top
                // row and the description hugs the top of the bottom row, so the pair meets at the
                // centre, and the name's -4 bottom margin pulls them closer still.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                // File icon
                var fileIcon = new FontIcon
                {
                    FontSize = 30d,
                    VerticalOptions = LayoutOptions.Center
                };
                // Spanning both rows with centre alignment keeps the icon vertically centred
                // across the whole row.
                Grid.SetRow(fileIcon, 0);
                Grid.SetRowSpan(fileIcon, 2);
                Grid.SetColumn(fileIcon, 0);
                fileIcon.SetValue(FontIcon.IconProperty, "thl-file-empty");
                // Unlike the FindResource values, a dynamic resource is tracked, so the icon picks
                // up the new colour if the "Primary" entry changes later.
                fileIcon.SetDynamicResource(Label.TextColorProperty, "Primary");
                grid.Children.Add(fileIcon);

                // File name
                var fileNameLabel = new Label
                {
                    Margin = new Thickness(0d, 0d, 0d, -4d),
                    AutomationId = "FileName",
                    FontFamily = (string)FindResource("CatamaranSemiBold"),
                    FontSize = 16d,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("MainTextColor"),
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(fileNameLabel, 0);
                Grid.SetColumn(fileNameLabel, 1);
                // Using nameof keeps the binding path in step with a rename of the attachment
                // property.
                fileNameLabel.SetBinding(Label.TextProperty, nameof(DocumentAttachment.FileName));
                grid.Children.Add(fileNameLabel);

                // Description
                var descriptionLabel = new Label
                {
                    AutomationId = "Description",
                    FontFamily = (string)FindResource("CatamaranMedium"),
                    FontSize = 13d,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("SubTextColor"),
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(descriptionLabel, 1);
                Grid.SetColumn(descriptionLabel, 1);
                descriptionLabel.SetBinding(Label.TextProperty, nameof(DocumentAttachment.Description));
                grid.Children.Add(descriptionLabel);

                // Context arrow
                var arrowIcon = new FontIcon
                {
                    Style = (Style)FindResource("ContextArrow")
                };
                Grid.SetRow(arrowIcon, 0);
                Grid.SetRowSpan(arrowIcon, 2);
                Grid.SetColumn(arrowIcon, 2);
                arrowIcon.SetValue(FontIcon.IconProperty, "thl-arrow");
                arrowIcon.SetDynamicResource(Label.TextColorProperty, "SubTextColor");
                grid.Children.Add(arrowIcon);

                cell.View = grid;
                return cell;
            });
        }

        /// <summary>
        /// Looks up a resource on the page first and then on the application.
        /// </summary>
        /// <param name="key">The resource key.</param>
        /// <returns>The resource value.</returns>
        private object FindResource(string key)
        {
            // The page's own dictionary takes priority, and it is skipped when Resources is null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Yields null when there is no current application or it has no dictionary. If the
            // dictionary exists but lacks the key, its indexer throws KeyNotFoundException.
            return Application.Current?.Resources?[key];
        }

        #endregion
    }
}
