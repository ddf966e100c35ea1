/*
 * End-to-end tests that sign in to the app against a stub server and walk the billing pages using
 * the BillingSteps helpers. Each test picks a company, a service and a booking, fills in the form
 * and confirms the dialog. It then reads the stub's stored rows and reopens pages to see the
 * result. Every test starts its own signed-in app and disposes of it at the end. Each page is
 * reached by waiting for its view model, so every wait depends on the previous tap having
 * navigated there.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>Adding a one-off and a recurring service to a company's bill; monthly parking.</summary>
    [Collection("Forms")]
    public class AddServiceOrProductTests
    {
        /// <summary>
        /// Every form is billed against this booking, and the stored rows tie it to booking id
        /// 710013.
        /// </summary>
        private const string SuiteBooking = "Suite 211 (Office)";

        [Fact]
        public async Task AOneOffAndARecurringServiceAreStoredAndShowInUpcomingBilling()
        {
            await using var app = await SignedInApp.StartAsync();
            var services = Open(app);
            app.PickService(services, "Lunch platter");
            app.PickBooking(SuiteBooking);
            var oneOff = app.WaitFor<OneOffBillingViewModel>();
            Assert.Equal(12m, oneOff.UnitPrice.Value); // the centre's price of the service
            app.Type(oneOff.Quantity, 3);
            // The total follows the typed quantity: 12 × 3 = 36.
            Assert.Equal(36m, oneOff.TotalPrice.Value);
            app.Tap(oneOff.ContinueCommand);
            app.Tap(app.Dialog<BillingDialogViewModel>().ConfirmCommand);
            Assert.True(app.Alerted("Success | Lunch platter has been added."));

            // After the alert the app is back on the category page, so the next service is picked
            // by reopening the item from that list.
            services = app.Reopen<SelectBillingItemViewModel>("AddServiceOrProduct");
            app.PickService(services, "Telephone line (monthly)");
            app.PickBooking(SuiteBooking);
            var recurring = app.WaitFor<RecurringBillingViewModel>();
            Assert.Equal(35m, recurring.UnitPrice.Value);
            app.Tap(recurring.ContinueCommand);
            app.Tap(app.Dialog<BillingDialogViewModel>().ConfirmCommand);
            Assert.True(app.Alerted("Success | Telephone line (monthly) has been added."));

            // Rows are matched on the company id and the service id, where 102 is the service id
            // the stub stores for this sale.
            var lunch = app.Stored("sales", sale => sale.Str("accountId") == BillingSteps.Northwind && sale.Str("serviceId") == "102").Single();
            // A one-off sale keeps the quantity and the 36 total and is flagged as not recurring,
            // with the flag stored as the string false.
            Assert.Equal(("710013", 3m, 36m, "false"), (lunch.Str("bookingId"), lunch.Dec("quantity"), lunch.Dec("totalPriceExTax"), lunch.Str("isRecurring")));
            var line = app.Stored("sales", sale => sale.Str("accountId") == BillingSteps.Northwind && sale.Str("serviceId") == "201" && sale.Str("bookingId") == "710013").Single();
            Assert.Equal("true", line.Str("isRecurring"));
            Assert.Equal(3, line.Objs("forwardCharges").Count()); // the server's monthly charges

            // Waits for the app to return to the category page before reopening, since Reopen taps
            // an item in the category list that is on top.
            app.WaitFor<CategoryViewModel>();
            var bill = app.Reopen<UpcommingBillViewModel>("UpcomingBilling");
            // The bill loads asynchronously, so this polls until refreshing ends and the lunch
            // line shows its total formatted in pounds.
            Assert.True(app.Until(() => !bill.IsRefreshing && bill.GroupedNonRecurringServices.SelectMany(group => group).Any(item => item.Title == "Lunch platter" && item.FormattedTotalAmount == "£36.00")));
            Assert.Contains(bill.GroupedRecurringServices.SelectMany(group => group), item => item.Title == "Telephone line (monthly)");
        }

        /// <summary>
        /// A unit price under the rule's minimum must block the form before anything is sent.
        /// </summary>
        [Fact]
        public async Task APriceBelowTheRulesMinimumShowsItsMessageAndSendsNothing()
        {
            await using var app = await SignedInApp.StartAsync();
            app.PickService(Open(app), "Courier dispatch");
            app.PickBooking(SuiteBooking);
            var form = app.WaitFor<OneOffBillingViewModel>();
            // The typed 10 is below the rule's minimum of 18.
            app.Type(form.UnitPrice, 10m);

            Assert.Equal(new[] { "Unit price must be greater than 18.0" }, form.UnitPrice.Errors);
            Assert.False(app.CanTap(form.ContinueCommand));
            // Count only tallies journal entries that returned 200, so zero means no sale was
            // stored.
            Assert.Equal(0, app.Count("POST", "/sales/api/v1/sales"));
        }

        [Fact]
        public async Task AParkingBayIsBookedForTheCompanyAndShowsAsBooked()
        {
            await using var app = await SignedInApp.StartAsync();
            var parking = OpenParking(app, Open(app));
            // The bay row is selected through the tapped command on the UI thread, the way a tap
            // would select it.
            app.Host.Invoke(() => parking.ParkingItemTappedCommand.Execute(parking.ParkingsToShow.Single(row => row.HeaderObject.InventoryName == "Parking Bay P2")));
            app.Tap(parking.ContinueCommand);

            var form = app.WaitFor<AddParkingBillingViewModel>();
            Assert.Equal("Parking Bay P2", form.ParkingInventoryName);
            Assert.Equal(250m, form.UnitPrice.Value); // the bay's monthly price
            // Setting the start date lets the form derive the end date and the total, and Type
            // waits for the form to settle.
            app.Type(form.StartDate, DateTime.Today);
            Assert.Equal(DateTime.Today.AddDays(345), form.EndDate.Value); // the office agreement's end
            var total = form.TotalPrice.Value;
            Assert.True(total > 250m * 11 && total < 250m * 12); // the server's breakdown: pro rata, then whole months
            app.Tap(form.ContinueCommand);
            app.Tap(app.Dialog<BillingDialogViewModel>().ConfirmCommand);
            Assert.True(app.Alerted("Success | Monthly parking has been added."));

            // The parking is stored as a booking of inventory 332 for the company, not as a sale.
            var booked = app.Stored("bookings", booking => booking.Str("accountId") == BillingSteps.Northwind && booking.Str("inventoryId") == "332").Single();
            Assert.Equal(("7000", "Parking Bay P2"), (booked.Str("productTypeId"), booked.Str("inventoryDescription")));
            // The stored start date is the date that was typed, which is today.
            Assert.Equal(DateTime.Today, booked.Date("startDate"));

            app.WaitFor<CategoryViewModel>();
            parking = OpenParking(app, app.Reopen<SelectBillingItemViewModel>("AddServiceOrProduct"));
            // Once the bay is booked, its row is expected to show grid items.
            Assert.NotEmpty(parking.ParkingsToShow.Single(row => row.HeaderObject.InventoryName == "Parking Bay P2").GridItems);
        }

        /// <summary>Customer → AddServiceOrProduct for Northwind: the service list.</summary>
        private static SelectBillingItemViewModel Open(SignedInApp app)
        {
            // Opens the AddServiceOrProduct item of the Customer category, which first asks for a
            // company.
            app.Open<CustomerPickerViewModel>("Customer", "AddServiceOrProduct");
            app.ChooseCompany("Northwind Traders Ltd");
            return app.WaitFor<SelectBillingItemViewModel>();
        }

        /// <summary>Monthly parking for the office agreement: the centre's bays once loaded.</summary>
        private static ParkingSelectionViewModel OpenParking(SignedInApp app, SelectBillingItemViewModel services)
        {
            // Monthly parking leads to a bay picker instead of a price form.
            app.PickService(services, "Monthly parking");
            app.PickBooking(SuiteBooking);
            var parking = app.WaitFor<ParkingSelectionViewModel>();
            // Waits until loading ends and both of the centre's bays are listed; callers pick from
            // these two rows.
            Assert.True(app.Until(() => !parking.IsBusy && parking.ParkingsToShow?.Count == 2));
            return parking;
        }
    }
}
