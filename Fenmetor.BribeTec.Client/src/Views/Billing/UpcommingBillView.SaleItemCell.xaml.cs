/*
 * Builds the row template for sale items on the upcoming bill page. For each bound SaleItem it
 * composes a title, booking reference, two forward-charge stacks and a total row with a progress
 * spinner into a ViewCell. Every control reads its data from the cell's binding context by
 * property path, so the cell keeps no state of its own.
 */
using Fenmetor.BribeTec.Client.Converters;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ActivityIndicator = Xamarin.Forms.ActivityIndicator;

namespace Fenmetor.BribeTec.Client.Views.Billing
{
    public partial class UpcommingBillView : BaseContentPage,
        IView<UpcommingBillViewModel>,
        IDisposableExtended
    {
        private DataTemplate CreateSaleItemTemplate()
        {
            // The factory lambda runs for each cell that is created, so every row gets its own
            // controls and gesture recognizers; one view instance cannot be placed in two parents.
            return new DataTemplate(() =>
            {
                var itemTap = new TapGestureRecognizer();
                // Path "." binds the whole SaleItem as the command parameter, so a tap tells the
                // handler which row was touched.
                itemTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var titleLabel = new Label();
                titleLabel.SetBinding(Label.TextProperty, nameof(SaleItem.Title));

                var bookingReferenceLabel = new Label();
                // This dotted path reads BookingReference from the item's Booking; if Booking is
                // null the binding resolves to no text rather than throwing.
                bookingReferenceLabel.SetBinding(Label.TextProperty, "Booking.BookingReference");

                var forwardChargesLayout = new StackLayout();
                forwardChargesLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(SaleItem.ForwardCharges));

                var totalLabel = new Label();
                totalLabel.SetBinding(Label.TextProperty, nameof(SaleItem.FormattedTotalAmount));

                var actionTap = new TapGestureRecognizer();
                actionTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var progressIndicator = new ActivityIndicator();
                // The spinner runs while the item is transient or has an action in progress.
                progressIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(SaleItem.IsTransientOrActionInProgress));

                var detailsTap = new TapGestureRecognizer();
                detailsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var forwardChargesDetailsLayout = new StackLayout();
                forwardChargesDetailsLayout.SetBinding(BindableLayout.ItemsSourceProperty, nameof(SaleItem.ForwardCharges));
                // This tap sits only on the second forward-charges stack.
                forwardChargesDetailsLayout.GestureRecognizers.Add(detailsTap);

                var totalLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { totalLabel, progressIndicator }
                };
                // This tap covers only the total and spinner row.
                totalLayout.GestureRecognizers.Add(actionTap);

                var itemLayout = new StackLayout
                {
                    Children =
                    {
                        titleLabel,
                        bookingReferenceLabel,
                        forwardChargesLayout,
                        totalLayout,
                        forwardChargesDetailsLayout
                    }
                };
                itemLayout.GestureRecognizers.Add(itemTap);

                return new ViewCell { View = itemLayout };
            });
        }
    }
}
