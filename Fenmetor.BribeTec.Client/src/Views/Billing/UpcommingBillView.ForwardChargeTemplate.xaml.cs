/*
 * Builds the row template for forward charges in the upcoming bill view. Each row is a two-column
 * grid: the charge description on the left and its formatted total amount on the right. Fonts and
 * colours come from the page's resources first, falling back to the application's resources.
 */
using Fenmetor.BribeTec.Client.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;
using Picker = Xamarin.Forms.Picker;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    public partial class UpcommingBillView : BaseContentPage,IView<UpcommingBillViewModel>
    {
        private DataTemplate CreateForwardChargeTemplate()
        {
            // The factory runs each time the template is instantiated, so every row gets its own
            // grid and labels rather than sharing controls.
            return new DataTemplate(() =>
            {
                // The star column takes whatever width remains after the auto column fits the
                // amount. A long description is therefore tail-truncated before the amount loses
                // space.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };

                var descriptionLabel = new Label
                {
                    AutomationId = "BillingItemChargeDescription",
                    FontFamily = (string)FindResource("CatamaranMedium"),
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("MainTextColor")
                };
                Grid.SetColumn(descriptionLabel, 0);
                descriptionLabel.SetBinding(Label.TextProperty, nameof(ForwardCharge.ChargeDescription));
                grid.Children.Add(descriptionLabel);

                var amountLabel = new Label
                {
                    AutomationId = "BillingItemFormattedTotalAmount",
                    FontFamily = (string)FindResource("CatamaranMedium"),
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.End,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = (Color)FindResource("SubTextColor")
                };
                Grid.SetColumn(amountLabel, 1);
                amountLabel.SetBinding(Label.TextProperty, nameof(ForwardCharge.FormattedTotalAmount), BindingMode.OneWay);
                grid.Children.Add(amountLabel);

                return grid;
            });
        }

        private object FindResource(string key)
        {
            // A key defined on the page overrides the application-wide one. If the key is in
            // neither dictionary, the indexer below throws rather than returning null.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
