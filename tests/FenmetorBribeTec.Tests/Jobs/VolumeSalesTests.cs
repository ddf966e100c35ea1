/*
 * Sells one service to two bookings of the same company through the volume sales flow. AddSale
 * runs each sale from picking the service up to the review page, and the review collects sales
 * until Continue is tapped. The test then checks three things: one batch request stored a sale per
 * booking with its quantity and price, no error alert was shown, and the app's pending volume
 * sales list was emptied.
 */
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>A service sold to several bookings of a company, recorded as one sale per booking.</summary>
    [Collection("Forms")]
    public class VolumeSalesTests
    {
        [Fact]
        public async Task ASaleIsRecordedOnTheServerForEachBookingReviewed()
        {
            await using var app = await SignedInApp.StartAsync();
            var services = app.Open<SelectBillingItemViewModel>("Centre", "VolumeSales");
            AddSale(app, services, "Suite 211 (Office)", 3);
            var review = app.WaitFor<VolumeSalesReviewViewModel>();
            Assert.Single(review.VolumeSales);
            app.Tap(review.AddNewSaleCommand);

            AddSale(app, app.WaitFor<SelectBillingItemViewModel>(), "Suite 210 (Office)", 4);
            review = app.WaitFor<VolumeSalesReviewViewModel>();
            // Sales appear in the order they were added, with quantities 3 and 4.
            Assert.Equal(new[] { 3.0, 4.0 }, review.VolumeSales.Select(sale => sale.SaleItem.Quantity));
            app.Tap(review.ContinueCommand);
            var confirm = app.Dialog<VolumeSalesConfirmationDialogViewModel>();
            // The dialog totals 2 sales at 3 × 4.5 + 4 × 4.5 = 13.5 + 18 = 31.5.
            Assert.Equal(("2", "£31.50"), (confirm.TotalSales, confirm.TotalPrice));
            app.Tap(confirm.SubmitCommand);

            Assert.True(app.Alerted("Success | The volume sales have been added."));
            app.WaitFor<CategoryViewModel>();
            Assert.DoesNotContain(app.Host.Lines, line => line.StartsWith("alert: Error"));
            // Both sales go to the server in one batch POST, not one request each.
            Assert.Equal(1, app.Count("POST", "/sales/api/v1/sales/batch"));
            // Leaving out sale 600002 keeps only the sales made by this run, which the next
            // assertion expects to be exactly two.
            var sold = app.Stored("sales", sale => sale.Str("accountId") == BillingSteps.Northwind && sale.Str("serviceId") == "101" && sale.Str("bookingLocationNumber") == "1001"
                                                   && sale.Str("id") != "600002");
            // Each booking gets its own sale, priced as quantity × 4.5: 3 gives 13.5 and 4 gives
            // 18.
            Assert.Equal(new[] { ("710013", 3m, 13.5m), ("710004", 4m, 18m) }, sold.Select(sale => (sale.Str("bookingId"), sale.Dec("quantity"), sale.Dec("totalPriceExTax"))));
            // The pending volume sales held by the app's service are cleared after submission.
            Assert.Empty(app.Host.Resolve<IVolumeSalesService>().VolumeSales);
        }

        /// <summary>The service, the company, the booking and the quantity of one sale, up to its review.</summary>
        private static void AddSale(SignedInApp app, SelectBillingItemViewModel services, string booking, double quantity)
        {
            app.PickService(services, "Coffee and tea (per person)");
            app.ChooseCompany("Northwind Traders Ltd");
            app.PickBooking(booking);
            var form = app.WaitFor<VolumeSalesViewModel>();
            // Both bookings show the same unit price of 4.5, which yields the totals checked after
            // submission.
            Assert.Equal(4.5m, form.UnitPrice.Value);
            app.Type(form.Quantity, quantity);
            app.Tap(form.ContinueCommand);
        }
    }
}
