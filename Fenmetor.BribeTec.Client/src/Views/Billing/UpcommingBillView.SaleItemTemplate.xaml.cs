/*
 * Builds in code the visual row for one sale item in the upcoming bill list and returns it as a
 * Grid. Values shown in the row bind to the item, but the tap commands bind to the page's view
 * model through the named root view of the owning page. Styles, colours, converters and templates
 * are looked up by key, first on the owning page and then on the application.
 */
using System;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    public partial class UpcommingBillView : BaseContentPage, IView<UpcommingBillViewModel>
    {
        /// <summary>
        /// The handler has an empty body, so a change of binding context takes no action here.
        /// </summary>
        void OnBindingContextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Keeps the owning page so that its named elements and page-level resources can be reached
        /// while the row is built.
        /// </summary>
        private sealed class SaleItemTemplate
        {
            readonly UpcommingBillView owner;

            public SaleItemTemplate(UpcommingBillView owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// Each call builds a new, unshared Grid. Its columns are the select icon, the title
            /// and date, the price, and a fixed 20-unit column for the warning icon. Its rows are
            /// the title, the date and the forward charges.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The item's own binding context is the sale item, so commands on the page's view
                // model are reached through this element's BindingContext. When the owner is null
                // or no element has this name, rootView is null.
                var rootView = owner?.FindByName<object>("UpcommingBillRootView");

                var grid = new Grid
                {
                    Padding = new Thickness(32, 12, 16, 12),
                    BackgroundColor = Color.White,
                    ColumnSpacing = 16,
                    RowSpacing = 0
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var itemTap = new TapGestureRecognizer();
                itemTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemSelectedCommand", source: rootView));
                // The path "." hands the sale item itself to the command, so the page view model
                // knows which row was tapped.
                itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                grid.GestureRecognizers.Add(itemTap);

                var selectIcon = new FontIcon
                {
                    AutomationId = "SelectCheckbox",
                    FontSize = 20,
                    InputTransparent = true,
                    TextColor = (Color)FindResource("SubTextColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                // This is the unchecked icon. The trigger below swaps both the icon and its colour
                // while IsSelected matches "True", and restores them when it stops matching.
                selectIcon.SetValue(FontIcon.IconProperty, "th-square");
                Grid.SetRow(selectIcon, 0);
                Grid.SetRowSpan(selectIcon, 2);
                Grid.SetColumn(selectIcon, 0);
                var selectedTrigger = new DataTrigger(typeof(FontIcon))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = FontIcon.IconProperty, Value = "th-check-square" });
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("Primary") });
                selectIcon.Triggers.Add(selectedTrigger);
                grid.Children.Add(selectIcon);

                // The title and booking reference sit side by side in the star column, so the
                // title truncates at its tail before pushing the price column.
                var titleRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 8
                };
                Grid.SetRow(titleRow, 0);
                Grid.SetColumn(titleRow, 1);

                var titleLabel = new Label
                {
                    AutomationId = "BillingItemTitle",
                    FontFamily = (string)FindResource("CatamaranSemiBold"),
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("MainTextColor")
                };
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleRow.Children.Add(titleLabel);

                var bookingReferenceLabel = new Label
                {
                    AutomationId = "BookingReference",
                    FontFamily = (string)FindResource("CatamaranSemiBold"),
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    MinimumWidthRequest = 200,
                    TextColor = (Color)FindResource("Primary")
                };
                // With reference 1234 the text becomes "#1234". A null reference gives empty text
                // instead.
                bookingReferenceLabel.SetBinding(Label.TextProperty, new Binding("Booking.BookingReference", stringFormat: "#{0}") { TargetNullValue = "" });
                titleRow.Children.Add(bookingReferenceLabel);
                grid.Children.Add(titleRow);

                var totalPriceLabel = new Label
                {
                    AutomationId = "BillingItemTotalPrice",
                    FontFamily = (string)FindResource("CatamaranMedium"),
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.End,
                    TextColor = (Color)FindResource("SubTextColor"),
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(totalPriceLabel, 0);
                Grid.SetColumn(totalPriceLabel, 2);
                // Visibility comes from the CountToBoolConverter resource applied to
                // ForwardCharges with parameter "False". A null ForwardCharges supplies "True" as
                // the target null value.
                totalPriceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ForwardCharges", converter: (IValueConverter)FindResource("CountToBoolConverter"), converterParameter: "False") { TargetNullValue = "True" });
                totalPriceLabel.SetBinding(Label.TextProperty, new Binding("FormattedTotalAmount"));
                grid.Children.Add(totalPriceLabel);

                var dateLabel = new Label
                {
                    AutomationId = "BillingItemDate",
                    FontFamily = (string)FindResource("CatamaranMedium"),
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = (Color)FindResource("SubTextColor"),
                    VerticalOptions = LayoutOptions.Start
                };
                Grid.SetRow(dateLabel, 1);
                Grid.SetColumn(dateLabel, 1);
                // The whole item is passed to the converter rather than a single property.
                dateLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)FindResource("SaleItemFormatedDateDescriptionConverter")));
                grid.Children.Add(dateLabel);

                var warningIcon = new FontIcon
                {
                    AutomationId = "InTransientOrActionInProgress",
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.Center,
                    InputTransparent = false,
                    TextColor = (Color)FindResource("Primary"),
                    VerticalOptions = LayoutOptions.Center
                };
                warningIcon.SetValue(FontIcon.IconProperty, "thl-warning");
                Grid.SetRow(warningIcon, 0);
                Grid.SetRowSpan(warningIcon, 2);
                Grid.SetColumn(warningIcon, 3);
                warningIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTransientOrActionInProgress"));
                var warningTap = new TapGestureRecognizer();
                // This command is also resolved on the page view model through rootView and
                // receives the tapped item.
                warningTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowBookingActionMessageCommand", source: rootView));
                warningTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                warningIcon.GestureRecognizers.Add(warningTap);
                grid.Children.Add(warningIcon);

                // The nested list spans the title and price columns in the third row. Because it
                // is input transparent, taps over it go to the element beneath it rather than to
                // the list.
                var forwardCharges = new CustomControls.CollectionView
                {
                    Margin = new Thickness(0, 8),
                    InputTransparent = true
                };
                Grid.SetRow(forwardCharges, 2);
                Grid.SetColumn(forwardCharges, 1);
                Grid.SetColumnSpan(forwardCharges, 2);
                // If the key is missing, FindResource returns null and the list gets no item
                // template. Keys cast to Color must resolve, because unboxing a null result into
                // the Color struct throws.
                forwardCharges.ItemTemplate = (DataTemplate)FindResource("ForwardChangeDataTemplate");
                forwardCharges.SetBinding(CustomControls.CollectionView.ItemsSourceProperty, new Binding("ForwardCharges"));
                grid.Children.Add(forwardCharges);

                return grid;
            }

            /// <summary>
            /// The page's resources take precedence over the application's when both define the
            /// same key. A key found in neither, or a missing owner or application, yields null.
            /// </summary>
            object FindResource(string key)
            {
                if (owner?.Resources != null && owner.Resources.TryGetValue(key, out var value))
                    return value;
                if (Xamarin.Forms.Application.Current?.Resources != null && Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                return null;
            }
        }
    }
}
