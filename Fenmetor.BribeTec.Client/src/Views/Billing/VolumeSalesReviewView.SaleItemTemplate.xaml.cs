/*
 * Builds, in code rather than XAML, the view tree for one sale item row in the volume sales review
 * page. The outer grid holds a checkbox glyph and an expandable view, whose header shows category,
 * title and contact and whose body lists booking, date, time, quantity and total. Bindings are
 * relative to the row's binding context: most paths go through its SaleItem, while ContactFullName
 * and FormatPrice are read from the context itself. Colors, fonts and converters come from
 * FindResource, which checks the page's resources before the application's.
 */
using System;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.CustomControls.ExpandableCollectionView;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Client.Views.Pages;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    public partial class VolumeSalesReviewView : BaseContentPage, IView<VolumeSalesReviewViewModel>, IDisposableExtended, IDisposable
    {
        /// <summary>
        /// Each call creates a new set of controls with nothing cached, so no view instance is
        /// shared between rows.
        /// </summary>
        private object LoadSaleItemTemplate()
        {
            // Shows an unchecked square by default; the trigger below swaps the glyph and color
            // while the bound selection flag matches "True", and the defaults return when it stops
            // matching.
            var checkboxIcon = new FontIcon
            {
                Margin = new Thickness(0, 12, 10, 0),
                AutomationId = "CheckboxIcon",
                FontSize = 20,
                Icon = "th-square",
                TextColor = (Color)FindResource("SubTextColor"),
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                Triggers =
                {
                    new DataTrigger(typeof(FontIcon))
                    {
                        Binding = new Binding("SaleItem.IsSelected"),
                        Value = "True",
                        Setters =
                        {
                            new Setter { Property = FontIcon.IconProperty, Value = "th-check-square" },
                            new Setter { Property = Label.TextColorProperty, Value = FindResource("Primary") }
                        }
                    }
                }
            };
            // The checkbox sits in the Auto-width first column of the outer grid built at the end
            // of this method.
            Grid.SetColumn(checkboxIcon, 0);

            var categoryIcon = new FontIcon
            {
                AutomationId = "CategoryIcon",
                FontSize = 30,
                VerticalOptions = LayoutOptions.Center
            };
            // The glyph is derived from SaleItem.CategoryId by the converter resource; the cast
            // throws if that resource is not an IValueConverter.
            categoryIcon.SetBinding(FontIcon.IconProperty, new Binding("SaleItem.CategoryId", converter: (IValueConverter)FindResource("CategoryToIconConverter")));
            // A dynamic resource follows later changes to "Primary", unlike the FindResource
            // values, which are read once when the row is built.
            categoryIcon.SetDynamicResource(Label.TextColorProperty, "Primary");
            Grid.SetRow(categoryIcon, 0);
            // Spanning both header rows lets the icon center vertically against the title and
            // contact name together.
            Grid.SetRowSpan(categoryIcon, 2);
            Grid.SetColumn(categoryIcon, 0);

            // The negative bottom margin pulls the title down toward the contact name, and the
            // right margin keeps it from running under the expand arrow.
            var saleTitle = new Label
            {
                Margin = new Thickness(0, 0, 40, -4),
                AutomationId = "SaleTitle",
                FontFamily = (string)FindResource("CatamaranSemiBold"),
                FontSize = 15,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindResource("MainTextColor"),
                VerticalOptions = LayoutOptions.End
            };
            saleTitle.SetBinding(Label.TextProperty, "SaleItem.Title");
            Grid.SetRow(saleTitle, 0);
            Grid.SetColumn(saleTitle, 1);

            var contactName = new Label
            {
                AutomationId = "ContactName",
                FontFamily = (string)FindResource("CatamaranMedium"),
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindResource("SubTextColor"),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            contactName.SetBinding(Label.TextProperty, "ContactFullName");
            Grid.SetRow(contactName, 1);
            Grid.SetColumn(contactName, 1);

            // Column 0 is a fixed 30 units wide to match the category icon, and column 1 takes the
            // remaining width for the title and contact name. The two star-height rows split the
            // header height evenly.
            var header = new Grid
            {
                ColumnSpacing = 16,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 30 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = 15 }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                },
                Children =
                {
                    categoryIcon,
                    saleTitle,
                    contactName
                }
            };

            // Five Auto rows, one per caption and value pair. Captions go in column 1 and values
            // in column 2. For example, CreateCaptionLabel(3, "QuantityLabel", "Quantity") places
            // translated text at row 3, column 1, and the matching value label binds
            // SaleItem.Quantity at row 3, column 2. The time format reaches String.Format as
            // "{0:hh\:mm}", with the colon escaped.
            var details = new Grid
            {
                Padding = new Thickness(0, 5),
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children =
                {
                    CreateCaptionLabel(0, "BookingLabel", "BookingName"),
                    CreateValueLabel(0, "BookingTitle", new Binding("SaleItem.Booking.Title")),
                    CreateCaptionLabel(1, "StartDateLabel", "StartDate"),
                    CreateValueLabel(1, "StartDate", new Binding("SaleItem.StartDate", converter: (IValueConverter)FindResource("DateTimeFormatConverter"))),
                    CreateCaptionLabel(2, "StartTimeLabel", "LblStartTime"),
                    CreateValueLabel(2, "StartTime", new Binding("SaleItem.DeliveryTime", stringFormat: "{0:hh\\:mm}")),
                    CreateCaptionLabel(3, "QuantityLabel", "Quantity"),
                    CreateValueLabel(3, "SaleQuantity", new Binding("SaleItem.Quantity")),
                    CreateCaptionLabel(4, "TotalPriceLabel", "Total"),
                    CreateValueLabel(4, "SaleTotalPrice", new Binding("FormatPrice"))
                }
            };

            // The minimum height keeps a collapsed row tappable even if the header measures
            // smaller.
            var expandableView = new ExpandableView
            {
                AutomationId = "ExpandableView",
                MinimumHeightRequest = 50
            };
            Grid.SetColumn(expandableView, 1);
            expandableView.SetValue(ExpandableView.ArrowColorProperty, Color.Black);
            expandableView.SetValue(ExpandableView.IsArrowVisibleProperty, (bool?)true);
            // Rows start collapsed, so only the header is visible until the user expands one.
            expandableView.SetValue(ExpandableView.IsExpandedProperty, false);
            expandableView.Header = header;
            expandableView.ContentView = details;

            // The white background with a 2-unit top margin leaves a thin gap above each row.
            return new Grid
            {
                Margin = new Thickness(0, 2, 0, 0),
                Padding = new Thickness(16, 5),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                Children =
                {
                    checkboxIcon,
                    expandableView
                }
            };
        }

        /// <summary>
        /// Captions are static translated text, not bindings, so they do not change with the
        /// binding context.
        /// </summary>
        private Label CreateCaptionLabel(int row, string automationId, string textKey)
        {
            var label = CreateDetailLabel(row, 1, automationId, "CatamaranMedium");
            label.Margin = new Thickness(0, 0, 12, 0);
            label.Text = TranslateText(textKey);
            return label;
        }

        /// <summary>
        /// Values go in column 2 in a bold font and take their text only from the supplied binding,
        /// which may carry its own converter or string format.
        /// </summary>
        private Label CreateValueLabel(int row, string automationId, BindingBase binding)
        {
            var label = CreateDetailLabel(row, 2, automationId, "CatamaranBold");
            label.SetBinding(Label.TextProperty, binding);
            return label;
        }

        /// <summary>
        /// Shared base for captions and values, so both use the same size, color, truncation and
        /// top alignment within their grid cell.
        /// </summary>
        private Label CreateDetailLabel(int row, int column, string automationId, string fontFamilyKey)
        {
            var label = new Label
            {
                AutomationId = automationId,
                FontFamily = (string)FindResource(fontFamilyKey),
                FontSize = 13,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = (Color)FindResource("MainTextColor"),
                VerticalOptions = LayoutOptions.Start
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            return label;
        }

        private static string TranslateText(string key)
        {
            // Runs the translation markup extension directly, with no service provider, and casts
            // its result to string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private object FindResource(string key)
        {
            // A key in the page's own dictionary takes precedence over the same key at application
            // level; Resources may be null if the page has none.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // The application dictionary indexer throws if the key is missing there too, so every
            // key used above must be defined at one of the two levels.
            return Application.Current.Resources[key];
        }
    }
}
