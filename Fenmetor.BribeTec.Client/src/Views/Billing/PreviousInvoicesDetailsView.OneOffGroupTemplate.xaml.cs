/*
 * Builds in code the row template for one-off line item groups on the previous invoice details
 * page, and looks up the styles it uses. Each row is a four-column grid: a tappable selection
 * icon, the service name, the formatted total and an empty 15-unit column. Tapping the icon sends
 * the row's item to the page view model's group selection command. A data trigger swaps the icon
 * glyph and color while that item's IsSelected is true.
 */
#region Using Directives

using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fenmetor.BribeTec.Common;

#endregion Using Directives

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    public partial class PreviousInvoicesDetailsView : BaseContentPage, IView<PreviousInvoicesDetailsViewModel>
    {
        #region Private Methods

        private DataTemplate CreateLineItemGroupTemplate()
        {
            // The factory runs once for each row the list creates, so each row gets its own grid,
            // gesture and trigger, and FindResource runs again for each one.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(16, 12),
                    BackgroundColor = Color.White,
                    ColumnSpacing = 16
                };
                // The two Auto columns fit the icon and the amount, and the star column takes the
                // remaining width, so a long service name is truncated at its tail instead of
                // pushing the amount aside.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });

                var selectIcon = new FontIcon
                {
                    FontSize = 20,
                    InputTransparent = false,
                    TextColor = (Color)FindResource("SubTextColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(selectIcon, 0);
                selectIcon.SetValue(FontIcon.IconProperty, "th-square");

                var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The command belongs to the page's view model, not to the row item, so this
                // binding uses the root view as its source and reads the command through its
                // BindingContext.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.SelectLineItemGroupCommand", source: PreviousInvoicesDetailsRootView));
                // The "." binding passes the row's whole item as the command parameter.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                selectIcon.GestureRecognizers.Add(tapGesture);

                var selectedTrigger = new DataTrigger(typeof(FontIcon))
                {
                    Binding = new Binding("IsSelected"),
                    Value = "True"
                };
                // These setters apply only while the trigger matches and are undone when
                // IsSelected changes back.
                selectedTrigger.Setters.Add(new Setter { Property = FontIcon.IconProperty, Value = "th-check-square" });
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = FindResource("Primary") });
                selectIcon.Triggers.Add(selectedTrigger);
                grid.Children.Add(selectIcon);

                var serviceNameLabel = new Label
                {
                    AutomationId = "NonrecurringServiceName",
                    FontFamily = (string)FindResource("CatamaranSemiBold"),
                    FontSize = 16,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("MainTextColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(serviceNameLabel, 1);
                serviceNameLabel.SetBinding(Label.TextProperty, new Binding("ServiceName"));
                grid.Children.Add(serviceNameLabel);

                var totalAmountLabel = new Label
                {
                    AutomationId = "NonrecurringTotalAmount",
                    FontFamily = (string)FindResource("CatamaranSemiBold"),
                    FontSize = 16,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    TextColor = (Color)FindResource("MainTextColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(totalAmountLabel, 2);
                // The text arrives already formatted from the item, and no converter is applied
                // here.
                totalAmountLabel.SetBinding(Label.TextProperty, new Binding("FormattedTotalAmount"));
                grid.Children.Add(totalAmountLabel);

                return grid;
            });
        }

        /// <summary>
        /// The page's own dictionary is searched first, so a key defined there overrides the
        /// application's. If the page has no dictionary or lacks the key, the application
        /// dictionary's indexer is used, and it throws for a key missing there too.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }

        #endregion Private Methods
    }
}
