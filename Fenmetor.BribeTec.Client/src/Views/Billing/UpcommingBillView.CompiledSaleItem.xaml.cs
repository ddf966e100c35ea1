/*
 * Builds the visual tree for one upcoming-bill row in code. LoadDataTemplate creates a
 * four-column, three-row Grid holding a selection icon, a title and booking reference, a total
 * price, a date line, a warning icon and a nested list of forward charges. Each element binds to
 * the row item. The two tap commands bind to the view model of the element named
 * "UpcommingBillRootView". FindReference and FindResource resolve names and static resources by
 * walking parentValues, and FindResource falls back to the application resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
#pragma warning disable 1591

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    public partial class UpcommingBillView :
        global::Fenmetor.BribeTec.Client.Views.Pages.BaseContentPage, global::Fenmetor.BribeTec.Common.IView<global::Fenmetor.BribeTec.Client.ViewModels.Billing.UpcommingBillViewModel>, global::Fenmetor.BribeTec.Common.IDisposableExtended, global::System.IDisposable
    {
        private sealed partial class gb
        {
            internal object LoadDataTemplate()
            {
                var rootGrid = new Grid();
                // Giving each row's root its own NameScope keeps names from one instance separate
                // from names in another instance and from the page.
                NameScope.SetNameScope(rootGrid, new NameScope());
                rootGrid.Padding = new Thickness(32d, 12d, 16d, 12d);
                rootGrid.BackgroundColor = Color.White;
                // Column 0 holds the selection icon, column 1 the text, column 2 the price and the
                // fixed 20-unit column 3 the warning icon; rows 0 and 1 hold the text lines and
                // row 2 holds the forward charges.
                rootGrid.ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, *, Auto, 20");
                rootGrid.ColumnSpacing = 16d;
                rootGrid.RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto, Auto");
                rootGrid.RowSpacing = 0d;

                var rowTap = new TapGestureRecognizer();
                // The command comes from the root view's BindingContext rather than the row item,
                // so it is resolved once through FindReference when the template loads; the
                // parameter "." passes the row item itself.
                rowTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ItemSelectedCommand", source: FindReference("UpcommingBillRootView")));
                rowTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                rootGrid.GestureRecognizers.Add(rowTap);

                var selectIcon = new CustomControls.FontIcon();
                Grid.SetRow(selectIcon, 0);
                Grid.SetRowSpan(selectIcon, 2);
                Grid.SetColumn(selectIcon, 0);
                selectIcon.AutomationId = "SelectCheckbox";
                selectIcon.FontSize = 20d;
                selectIcon.SetValue(CustomControls.FontIcon.IconProperty, "th-square");
                // Being input-transparent lets taps on the icon fall through to the row's tap
                // recognizer, so selecting works anywhere on the row.
                selectIcon.InputTransparent = true;
                selectIcon.TextColor = (Color)FindResource("SubTextColor");
                selectIcon.VerticalOptions = LayoutOptions.Center;

                // When IsSelected matches "True", the icon switches to the checked glyph and the
                // Primary colour; otherwise the unchecked glyph and SubTextColor set above apply.
                var selectedTrigger = new DataTrigger(typeof(CustomControls.FontIcon));
                selectedTrigger.Binding = new Binding("IsSelected");
                selectedTrigger.Value = "True";
                selectedTrigger.Setters.Add(new Setter { Property = CustomControls.FontIcon.IconProperty, Value = "th-check-square" });
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("Primary") });
                selectIcon.Triggers.Add(selectedTrigger);
                rootGrid.Children.Add(selectIcon);

                var textStack = new StackLayout();
                Grid.SetRow(textStack, 0);
                Grid.SetColumn(textStack, 1);
                textStack.Orientation = StackOrientation.Vertical;
                textStack.Spacing = 8d;

                var titleLabel = new Label();
                titleLabel.AutomationId = "BillingItemTitle";
                titleLabel.FontFamily = (string)FindResource("CatamaranSemiBold");
                titleLabel.FontSize = 14d;
                titleLabel.HorizontalOptions = LayoutOptions.Start;
                titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                titleLabel.TextColor = (Color)FindResource("MainTextColor");
                textStack.Children.Add(titleLabel);

                var bookingReferenceLabel = new Label();
                bookingReferenceLabel.AutomationId = "BookingReference";
                bookingReferenceLabel.FontFamily = (string)FindResource("CatamaranSemiBold");
                bookingReferenceLabel.FontSize = 14d;
                bookingReferenceLabel.HorizontalOptions = LayoutOptions.Start;
                bookingReferenceLabel.MinimumWidthRequest = 200d;
                // With the format "#{0}", a reference of AB12 shows as "#AB12"; a null reference
                // shows as an empty string instead of "#".
                bookingReferenceLabel.SetBinding(Label.TextProperty, new Binding("Booking.BookingReference", stringFormat: "#{0}") { TargetNullValue = "" });
                bookingReferenceLabel.TextColor = (Color)FindResource("Primary");
                textStack.Children.Add(bookingReferenceLabel);
                rootGrid.Children.Add(textStack);

                var totalPriceLabel = new Label();
                Grid.SetRow(totalPriceLabel, 0);
                Grid.SetColumn(totalPriceLabel, 2);
                totalPriceLabel.AutomationId = "BillingItemTotalPrice";
                totalPriceLabel.FontFamily = (string)FindResource("CatamaranMedium");
                totalPriceLabel.FontSize = 13d;
                totalPriceLabel.HorizontalOptions = LayoutOptions.End;
                // Visibility depends on the ForwardCharges value passed through
                // CountToBoolConverter with the parameter "False"; when ForwardCharges is null,
                // TargetNullValue supplies "True".
                totalPriceLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ForwardCharges", converter: (IValueConverter)FindResource("CountToBoolConverter"), converterParameter: "False") { TargetNullValue = "True" });
                totalPriceLabel.SetBinding(Label.TextProperty, new Binding("FormattedTotalAmount"));
                totalPriceLabel.TextColor = (Color)FindResource("SubTextColor");
                totalPriceLabel.VerticalOptions = LayoutOptions.Start;
                rootGrid.Children.Add(totalPriceLabel);

                var dateLabel = new Label();
                Grid.SetRow(dateLabel, 1);
                Grid.SetColumn(dateLabel, 1);
                dateLabel.AutomationId = "BillingItemDate";
                dateLabel.FontFamily = (string)FindResource("CatamaranMedium");
                dateLabel.FontSize = 13d;
                dateLabel.HorizontalOptions = LayoutOptions.Start;
                // Binding "." hands the whole row item to the converter, so the date text can be
                // built from several of its properties.
                dateLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)FindResource("SaleItemFormatedDateDescriptionConverter")));
                dateLabel.TextColor = (Color)FindResource("SubTextColor");
                dateLabel.VerticalOptions = LayoutOptions.Start;
                rootGrid.Children.Add(dateLabel);

                var warningIcon = new CustomControls.FontIcon();
                Grid.SetRow(warningIcon, 0);
                Grid.SetRowSpan(warningIcon, 2);
                Grid.SetColumn(warningIcon, 3);
                warningIcon.AutomationId = "InTransientOrActionInProgress";
                warningIcon.FontSize = 20d;
                warningIcon.HorizontalOptions = LayoutOptions.Center;
                warningIcon.SetValue(CustomControls.FontIcon.IconProperty, "thl-warning");
                // Unlike the selection icon, this icon takes input, so a tap here runs
                // ShowBookingActionMessageCommand through its own recognizer instead of the row's
                // selection command.
                warningIcon.InputTransparent = false;
                warningIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTransientOrActionInProgress"));
                warningIcon.TextColor = (Color)FindResource("Primary");
                warningIcon.VerticalOptions = LayoutOptions.Center;

                var warningTap = new TapGestureRecognizer();
                warningTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ShowBookingActionMessageCommand", source: FindReference("UpcommingBillRootView")));
                warningTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                warningIcon.GestureRecognizers.Add(warningTap);
                rootGrid.Children.Add(warningIcon);

                // Spans the title and price columns in row 2; it is input-transparent, so a tap on
                // a forward-charge line still reaches the row's tap recognizer.
                var forwardChargesView = new CustomControls.CollectionView();
                Grid.SetRow(forwardChargesView, 2);
                Grid.SetColumn(forwardChargesView, 1);
                Grid.SetColumnSpan(forwardChargesView, 2);
                forwardChargesView.Margin = new Thickness(0d, 8d);
                forwardChargesView.InputTransparent = true;
                forwardChargesView.ItemTemplate = (DataTemplate)FindResource("ForwardChangeDataTemplate");
                forwardChargesView.SetBinding(CustomControls.CollectionView.ItemsSourceProperty, new Binding("ForwardCharges"));
                rootGrid.Children.Add(forwardChargesView);

                return rootGrid;
            }

            /// <summary>
            /// Returns the first non-null match for name from the name scopes of the BindableObject
            /// entries in parentValues, checked in order. It returns null when no scope defines the
            /// name, and the bindings that use it then get a null source.
            /// </summary>
            private object FindReference(string name)
            {
                foreach (var parent in parentValues.OfType<BindableObject>())
                {
                    // Parents without a name scope give null here and are skipped through the
                    // null-conditional call.
                    var value = NameScope.GetNameScope(parent)?.FindByName(name);
                    if (value != null)
                    {
                        return value;
                    }
                }

                return null;
            }

            /// <summary>
            /// Looks up a static resource, checking first the resource providers in parentValues in
            /// order and then Application.Current. The first hit wins, so a key defined on a nearer
            /// parent shadows the application-level one. The casts at the call sites throw if the
            /// stored value has another type.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var parent in parentValues.OfType<IResourcesProvider>())
                {
                    // IsResourcesCreated is tested first so that a provider whose dictionary has
                    // not been created is passed over.
                    if (parent.IsResourcesCreated && parent.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationValue))
                {
                    return applicationValue;
                }

                // A missing key stops template loading with this exception rather than returning
                // null and leaving the element half-styled.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
