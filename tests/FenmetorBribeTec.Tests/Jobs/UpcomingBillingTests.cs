/*
 * Drives the upcoming billing page for one company against the stub server: it lists the one-off
 * and recurring items, edits the quantity of a one-off item, deletes that item, and fully cancels
 * the booking behind the recurring fee. Each test starts its own signed-in app, and Open returns
 * only once the list has loaded. View-model state is read through app.Host.Invoke. Every result is
 * checked twice: once on the page, and once in the rows and request counts the stub server
 * recorded.
 */
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>Upcoming billing and editing an item; deleting an item or fully cancelling its booking.</summary>
    [Collection("Forms")]
    public class UpcomingBillingTests
    {
        [Fact]
        public async Task TheCompanysUpcomingItemsAreListedAndAnEditedItemIsStored()
        {
            // The app is disposed when the test ends, so no state carries over to the next test.
            await using var app = await SignedInApp.StartAsync();
            var bill = Open(app);
            Assert.Equal(new[] { "Courier dispatch" }, Titles(app, bill, recurring: false));
            Assert.Equal(new[] { "Office - Suite 211" }, Titles(app, bill, recurring: true));
            Assert.Equal("£36.00", app.Host.Invoke(() => bill.TotalAmount));

            // Single also checks that the recurring list holds exactly one item across all its
            // groups.
            var fee = app.Host.Invoke(() => bill.GroupedRecurringServices.SelectMany(group => group).Single());
            // The recurring fee is selected first to show that Edit is disabled for it; the same
            // ItemSelectedCommand then selects the courier item.
            app.Host.Invoke(() => bill.ItemSelectedCommand.Execute(fee));
            Assert.False(app.CanTap(bill.EditCommand)); // the agreement's own fee is not edited here
            var courier = app.Host.Invoke(() => bill.GroupedNonRecurringServices.SelectMany(group => group).Single());
            app.Host.Invoke(() => bill.ItemSelectedCommand.Execute(courier));
            app.Tap(bill.EditCommand);

            var form = app.WaitFor<OneOffBillingViewModel>();
            // The stored quantity of 2 is shown before it is changed to 5.
            Assert.Equal(2, form.Quantity.Value);
            app.Type(form.Quantity, 5);
            // The server prices quantity 5 at 90, an implied unit price of 90 / 5 = 18.
            Assert.Equal(90m, form.TotalPrice.Value); // priced by the server
            app.Tap(form.ContinueCommand);
            // Continue only opens a confirmation dialog, and the edit is sent only after
            // ConfirmCommand.
            app.Tap(app.Dialog<BillingDialogViewModel>().ConfirmCommand);

            Assert.True(app.Alerted("Success | Courier dispatch has been successfully edited."));
            // The page is awaited again after saving, and later checks use this instance.
            bill = app.WaitFor<UpcommingBillViewModel>();
            // The list reloads asynchronously, so Until polls until the edited row shows quantity
            // 5 and £90.00.
            Assert.True(app.Until(() => bill.GroupedNonRecurringServices.SelectMany(group => group).Any(item => item.Quantity == 5 && item.FormattedTotalAmount == "£90.00")));
            // The courier item is sale 600007 on the stub server, and its stored row must carry
            // the new quantity and price.
            var stored = app.Stored("sales", sale => sale.Str("id") == "600007").Single();
            Assert.Equal(5m, stored.Dec("quantity"));
            Assert.Equal(90m, stored.Dec("totalPriceExTax"));
        }

        [Fact]
        public async Task ADeletedItemAndAFullyCancelledBookingAreNoLongerBilled()
        {
            await using var app = await SignedInApp.StartAsync();
            var bill = Open(app);
            var courier = app.Host.Invoke(() => bill.GroupedNonRecurringServices.SelectMany(group => group).Single());
            app.Host.Invoke(() => bill.ItemSelectedCommand.Execute(courier));
            app.Tap(bill.DeleteCommand);
            var confirm = app.Dialog<ConfirmationDialogWithDescriptionViewModel>();
            Assert.StartsWith("Deleting Courier dispatch from ", confirm.Description);
            app.Tap(confirm.SubmitCommand);
            Assert.True(app.Alerted("Success | Courier dispatch has been deleted."));
            // Exactly one DELETE for that sale confirms the item was removed by a single request.
            Assert.Equal(1, app.Count("DELETE", "/sales/api/v1/sales/600007"));
            Assert.Empty(app.Stored("sales", sale => sale.Str("id") == "600007"));

            // Reopening reloads the list, which should now hold the recurring fee and no one-off
            // item.
            bill = app.Reopen<UpcommingBillViewModel>("UpcomingBilling");
            Assert.True(app.Until(() => !bill.IsBusy && bill.RecurringCount == 1 && bill.NonRecurringCount == 0));
            app.Host.Invoke(() => bill.SelectedType = 1);
            var fee = app.Host.Invoke(() => bill.GroupedRecurringServices.SelectMany(group => group).Single());
            app.Host.Invoke(() => bill.ItemSelectedCommand.Execute(fee));
            app.Tap(bill.DeleteCommand);
            confirm = app.Dialog<ConfirmationDialogWithDescriptionViewModel>();
            // For a recurring item the dialog describes a full cancellation of the booking rather
            // than a plain delete, and it names the address the email goes to.
            Assert.Contains("fully cancel the following Office", confirm.Description);
            Assert.EndsWith("An email will be sent to alice.smith@northwind.example", confirm.Description);
            app.Tap(confirm.SubmitCommand);

            // The termination is written asynchronously, so the test polls until a row for booking
            // 610013 reaches status Confirmed.
            Assert.True(app.Until(() => app.Stored("terminations", row => row.Str("bookingId") == "610013" && row.Str("status") == "Confirmed").Any()));
            var termination = app.Stored("terminations", row => row.Str("bookingId") == "610013").Single();
            Assert.Equal("21", termination.Str("terminationReasonId")); // the first full-cancellation reason of offices
            // Cancelling also changes the booking's own sale status, which is checked against the
            // value the stub server records.
            Assert.Equal("12020", app.Stored("bookings", row => row.Str("id") == "610013").Single().Str("saleStatus"));

            // The GET count is taken before reopening, so the wait below can tell a fresh load
            // apart from the earlier ones.
            var loads = app.Count("GET", "/sales/api/v1/sales");
            bill = app.Reopen<UpcommingBillViewModel>("UpcomingBilling");
            Assert.True(app.Until(() => app.Count("GET", "/sales/api/v1/sales") > loads && !bill.IsRefreshing));
            // With the item deleted and the booking cancelled, neither list has any entries.
            Assert.Equal(0, bill.RecurringCount + bill.NonRecurringCount);
        }

        /// <summary>Customer → UpcomingBilling for Northwind: the page once its list has loaded.</summary>
        private static UpcommingBillViewModel Open(SignedInApp app)
        {
            // The customer picker opens with UpcomingBilling as its target, and choosing the
            // company leads on to the bill page.
            app.Open<CustomerPickerViewModel>("Customer", "UpcomingBilling");
            app.ChooseCompany("Northwind Traders Ltd");
            var bill = app.WaitFor<UpcommingBillViewModel>();
            // Waiting until the page is not busy and has at least one item means callers never
            // read a list that is still loading.
            Assert.True(app.Until(() => !bill.IsBusy && bill.NonRecurringCount + bill.RecurringCount > 0));
            return bill;
        }

        /// <summary>
        /// Flattens the groups of one list into item titles, in group order.
        /// </summary>
        private static string[] Titles(SignedInApp app, UpcommingBillViewModel bill, bool recurring) => app.Host.Invoke(() =>
            (recurring ? bill.GroupedRecurringServices : bill.GroupedNonRecurringServices).SelectMany(group => group).Select(item => item.Title).ToArray());
    }
}
