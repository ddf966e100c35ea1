/*
 * Builds in code the row template for the list of previous invoices. Each row is a transparent
 * cell holding a white grid with four columns and two rows: a selection icon, a file icon, the
 * title above the date, and the number above the amount. Most text colors are bound to the item's
 * TotalIncludingTax through a converter that also receives a base color resource. Resources are
 * looked up first on this page and then on the application.
 */
using System;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    public partial class PreviousInvoicesView : BaseContentPage, IView<PreviousInvoicesViewModel>, IDisposableExtended, IDisposable
    {
        /// <summary>
        /// The factory lambda runs for each cell the list creates, so every row gets its own
        /// controls. Resources are resolved when a cell is built. Bindings resolve against each
        /// item, which is expected to expose IsSelected, Title, InvoiceDate, Number,
        /// FormattedAmount and TotalIncludingTax.
        /// </summary>
        private DataTemplate CreateInvoiceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // The fixed height is shared evenly by the grid's two star rows, after the grid's
                // 2-unit top margin.
                var cell = new ViewCellTransparent
                {
                    Height = 62,
                    IsEnabled = true
                };

                // The first and last columns size to their content, and the 30-wide column matches
                // the file icon's font size. The star column takes the remaining width, so the
                // title and date truncate rather than push the number and amount off the row.
                var resultItemGrid = new Grid
                {
                    StyleId = "ResultItemGrid",
                    Margin = new Thickness(0, 2, 0, 0),
                    Padding = new Thickness(16, 0),
                    BackgroundColor = Color.White,
                    ColumnSpacing = 16,
                    RowSpacing = 0,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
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

                var selectionIcon = new FontIcon
                {
                    FontSize = 20,
                    InputTransparent = true,
                    TextColor = (Color)FindResource("SubTextColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                selectionIcon.SetValue(FontIcon.IconProperty, "th-square");
                // While the item's IsSelected matches the trigger, the empty square becomes a
                // checked one in the dynamic Primary color. When it stops matching, the setters
                // are undone and the icon returns to th-square in SubTextColor.
                selectionIcon.Triggers.Add(new DataTrigger(typeof(FontIcon))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True",
                    Setters =
                    {
                        new Setter { Property = FontIcon.IconProperty, Value = "th-check-square" },
                        new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("Primary") }
                    }
                });
                Grid.SetRow(selectionIcon, 0);
                // Spanning both rows with centered options keeps the icon vertically centered in
                // the whole cell.
                Grid.SetRowSpan(selectionIcon, 2);
                Grid.SetColumn(selectionIcon, 0);
                resultItemGrid.Children.Add(selectionIcon);

                var fileIcon = new FontIcon
                {
                    FontSize = 30,
                    VerticalOptions = LayoutOptions.Center
                };
                fileIcon.SetValue(FontIcon.IconProperty, "thl-file");
                // Primary is passed to the converter as the base color, so the icon's color also
                // follows the invoice total.
                fileIcon.SetBinding(Label.TextColorProperty, CreateTotalColorBinding("Primary"));
                Grid.SetRow(fileIcon, 0);
                Grid.SetRowSpan(fileIcon, 2);
                Grid.SetColumn(fileIcon, 1);
                resultItemGrid.Children.Add(fileIcon);

                // Bottom-aligned in row 0 with a negative bottom margin, the title sits close to
                // the top-aligned date in row 1, so the pair reads as one block.
                var titleLabel = new Label
                {
                    Margin = new Thickness(0, 0, 0, -4),
                    AutomationId = "TitleLabel",
                    FontFamily = (string)FindResource("CatamaranSemiBold"),
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.End
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.SetBinding(Label.TextColorProperty, CreateTotalColorBinding("MainTextColor"));
                Grid.SetRow(titleLabel, 0);
                Grid.SetColumn(titleLabel, 2);
                resultItemGrid.Children.Add(titleLabel);

                var invoiceDateLabel = new Label
                {
                    AutomationId = "InvoiceDateLabel",
                    FontFamily = (string)FindResource("CatamaranMedium"),
                    FontSize = 13,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.Start
                };
                // The raw InvoiceDate is turned into display text by the DateTimeFormatConverter
                // resource.
                invoiceDateLabel.SetBinding(Label.TextProperty, new Binding("InvoiceDate", converter: (IValueConverter)FindResource("DateTimeFormatConverter")));
                invoiceDateLabel.SetBinding(Label.TextColorProperty, CreateTotalColorBinding("SubTextColor"));
                Grid.SetRow(invoiceDateLabel, 1);
                Grid.SetColumn(invoiceDateLabel, 2);
                resultItemGrid.Children.Add(invoiceDateLabel);

                // The right margin adds 10 units to the grid's 16-unit padding, insetting the
                // right-aligned number and amount.
                var numberLabel = new Label
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    AutomationId = "NumberLabel",
                    FontFamily = (string)FindResource("CatamaranSemiBold"),
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.End
                };
                numberLabel.SetBinding(Label.TextProperty, new Binding("Number"));
                numberLabel.SetBinding(Label.TextColorProperty, CreateTotalColorBinding("MainTextColor"));
                Grid.SetRow(numberLabel, 0);
                Grid.SetColumn(numberLabel, 3);
                resultItemGrid.Children.Add(numberLabel);

                var formattedAmountLabel = new Label
                {
                    Margin = new Thickness(0, 0, 10, 0),
                    AutomationId = "FormattedAmountLabel",
                    FontFamily = (string)FindResource("CatamaranMedium"),
                    FontSize = 13,
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalOptions = LayoutOptions.Start
                };
                formattedAmountLabel.SetBinding(Label.TextProperty, new Binding("FormattedAmount"));
                formattedAmountLabel.SetBinding(Label.TextColorProperty, CreateTotalColorBinding("SubTextColor"));
                Grid.SetRow(formattedAmountLabel, 1);
                Grid.SetColumn(formattedAmountLabel, 3);
                resultItemGrid.Children.Add(formattedAmountLabel);

                cell.View = resultItemGrid;
                return cell;
            });
        }

        /// <summary>
        /// Creates a new binding on TotalIncludingTax for each element, handing the converter the
        /// color found under colorKey. One converter can therefore serve elements with different
        /// base colors. The color is read once here, so later changes to that resource do not reach
        /// the binding, unlike the DynamicResource used in the selection trigger.
        /// </summary>
        private Binding CreateTotalColorBinding(string colorKey)
        {
            return new Binding(
                "TotalIncludingTax",
                converter: (IValueConverter)FindResource("PreviousInvoicesTextColorConverter"),
                converterParameter: FindResource(colorKey));
        }

        /// <summary>
        /// The page's own dictionary wins when it holds the key. Otherwise the application
        /// dictionary's indexer is used, which throws when the key is absent there too. Callers
        /// cast the result, so a resource of the wrong type fails at the cast.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            // Relies on Application.Current being set when templates are built.
            return Application.Current.Resources[key];
        }
    }
}
