/*
 * Drives the signed-in app through the centre menu's visitor jobs and checks both the view models
 * and the records in the in-process server's store. Each test starts its own app and server with
 * SignedInApp.StartAsync, and await using disposes them when the test ends. Every change to a view
 * model goes through app.Host.Invoke, so it runs on the app's main thread. app.Until pumps that
 * thread until a condition holds, or fails after SignedInApp.Wait. Private helpers wrap the
 * repeated steps: searching, opening a booking, submitting the confirmation dialog and reopening
 * the lounge visitors list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>
    /// "Receive a visitor" under the centre header; meeting-room bookings checked in and
    /// out; business-lounge visitors checked out and in.
    /// </summary>
    [Collection("Forms")]
    public class ReceiveAVisitorTests
    {
        [Fact]
        public async Task TodaysMeetingRoomBookingsAreCheckedInAndOutAtTheServer()
        {
            await using var app = await SignedInApp.StartAsync();
            var menu = app.Open<NavigationItemViewModel>("Centre", "ReceiveAVisitor");
            // Until returns false after SignedInApp.Wait if the title never appears, so the
            // assertion fails instead of the test hanging.
            Assert.True(app.Until(() => menu.Context?.Title == "London Bridge"));
            // Assert.Equal on sequences compares order, so the menu must list exactly these two
            // children in this order.
            Assert.Equal(new[] { "MeetingRoomDayOffice", "BusinessLoungeVisits" }, menu.Children.Select(item => item.Title));

            app.Host.Invoke(() => menu.SelectedItem = menu.Children.Single(item => item.Title == "MeetingRoomDayOffice"));
            var list = app.WaitFor<BookingSelectionViewModel>();
            // The list loads asynchronously; waiting for IsBusy to drop and the count to reach two
            // avoids reading a half-filled list.
            Assert.True(app.Until(() => !list.IsBusy && list.FilteredBookings?.Count == 2));
            Assert.Equal(new[] { "610001", "610002" }, list.FilteredBookings.Select(booking => booking.Id));
            // The search narrows the list to the one matching booking; searching "" afterwards
            // restores both, so OpenBooking can find 610001.
            Search(app, list, "contoso");
            Assert.Equal("610002", Assert.Single(list.FilteredBookings).Id);
            Search(app, list, "");

            // Check-in: the start time comes from the server's rules and is checked against them.
            var details = OpenBooking(app, list, "610001");
            Assert.Equal("Northwind Traders Ltd (Alice Smith)", details.BookingTitle);
            Assert.Equal(new TimeSpan(9, 0, 0), details.BookingStartTime.Value);
            // A 12:00 start breaks the server's rules for this booking, so the field turns invalid
            // and Continue is disabled at once.
            app.Host.Invoke(() => details.BookingStartTime.Value = new TimeSpan(12, 0, 0));
            Assert.False(details.BookingStartTime.IsValid);
            Assert.False(((ICommand)details.ContinueCommand).CanExecute(null));
            app.Host.Invoke(() => details.BookingStartTime.Value = new TimeSpan(9, 30, 0));
            // Polled rather than asserted at once, because Continue becomes enabled again only
            // once the app's thread has revalidated.
            Assert.True(app.Until(() => ((ICommand)details.ContinueCommand).CanExecute(null)));
            Confirm(app, details);
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Success | The meeting room booking has been checked in.")));
            // After check-in the app returns to the same list instance; Assert.Same checks
            // reference identity.
            Assert.Same(list, app.WaitFor<BookingSelectionViewModel>());
            // The refreshed row's description shows the new 09:30 start, so the list has reloaded
            // from the server.
            Assert.True(app.Until(() => !list.IsBusy && list.FilteredBookings?.SingleOrDefault(booking => booking.Id == "610001")?.Description?.Contains("09:30") == true));
            // Read straight from the server's store, so this checks what the server saved, not
            // what the client shows.
            Assert.Equal("10030", Booking(app, "610001").Str("saleStatus"));

            // Check-out later than booked: the server's fee reaches the confirmation.
            details = OpenBooking(app, list, "610002");
            // 610002 is already checked in by its host, so the same details page offers check-out.
            Assert.True(details.Booking.IsHostCheckedIn);
            // The price is kept so it can be compared once the later end time has been priced.
            var price = details.TotalPrice;
            app.Host.Invoke(() => details.BookingEndTime.Value = new TimeSpan(16, 0, 0));
            // Both conditions are polled together because the higher price arrives from the server
            // before Continue is enabled again.
            Assert.True(app.Until(() => details.TotalPrice > price && ((ICommand)details.ContinueCommand).CanExecute(null)));
            Confirm(app, details);
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Warning | The price may change when the booking is checked out.")));
            // The confirmation's description carries the telephone charge alongside the price
            // warning.
            Assert.Contains("Telephone charges will also be added: £2.50.", details.ConfirmationDialogWithDescriptionViewModel.Description);
            app.WaitFor<BookingSelectionViewModel>();
            var booking = Booking(app, "610002");
            Assert.Equal("10040", booking.Str("saleStatus"));
            Assert.EndsWith("T16:00:00", booking.Str("endDateActual"));
            // The journal keeps each request's body, so the checkout call must have sent this
            // additional fee.
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/bookings/api/v1/bookings/610002/checkout" && entry.Body.Contains("\"AdditionalFee\":47.5"));
        }

        [Fact]
        public async Task ALoungeVisitorIsCheckedOutAndCheckedInAgainWithAGuest()
        {
            await using var app = await SignedInApp.StartAsync();
            var visits = app.Open<BusinessLoungeVisitsViewModel>("Centre", "ReceiveAVisitor", "BusinessLoungeVisits");
            // Waits for at least one visit; Assert.Single below then insists on exactly one.
            Assert.True(app.Until(() => !visits.IsBusy && visits.FilteredBusinessLoungeVisits?.Count > 0));
            var visit = Assert.Single(visits.FilteredBusinessLoungeVisits);
            Assert.Equal(("Alice Smith", "Northwind Traders Ltd"), (visit.ContactName, visit.CompanyName));
            app.Host.Invoke(() =>
            {
                visits.Filter = "northwind";
                visits.SearchBusinessLoungeVisitsCommand.Execute(null);
            });
            // The filtered list must still hold the same visit object as before the search.
            Assert.True(app.Until(() => !visits.IsBusy && visits.FilteredBusinessLoungeVisits?.SingleOrDefault() == visit));

            // Check the visitor out.
            app.Host.Invoke(() => visits.SelectBusinessLoungeVisitCommand.Execute(visit));
            app.Host.Invoke(() => visits.ContinueCommand.Execute(null));
            var checkOut = app.WaitFor<BusinessLoungeCheckOutViewModel>();
            // MembershipType is filled by a load, so a non-null value marks that load as done.
            Assert.True(app.Until(() => !checkOut.IsBusy && checkOut.MembershipType != null));
            Assert.Equal("Business Lounge", checkOut.MembershipType);
            Assert.Equal("Northwind Traders Ltd", checkOut.Context.SelectedAccount.Name);
            Assert.Equal(1m, checkOut.Quantity);
            app.Host.Invoke(() => ((ICommand)checkOut.ContinueCommand).Execute(null));
            // Continue opens a confirmation dialog; Submit presses its submit button and waits for
            // the popups to close.
            Submit(app);
            var centre = app.WaitFor<CategoryViewModel>();
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Success | The business lounge check-out is complete.")));
            // The server's stored visit LV-1 now has a check-out date.
            Assert.NotNull(app.Backend.Store.Find("loungeVisits", "LV-1").Str("checkOutDate"));

            // No one is left in the lounge; check her in again, with a guest.
            visits = OpenVisits(app, centre);
            // With the only visit checked out, the list shows its empty state.
            Assert.True(app.Until(() => !visits.IsBusy && visits.IsCollectionEmpty));
            app.Host.Invoke(() => visits.AddCommand.Execute(null));
            // Add opens a customer picker; ChooseCompany searches, selects and continues.
            app.ChooseCompany("Northwind Traders Ltd");
            var checkIn = app.WaitFor<BusinessLoungeBookingDetailsViewModel>();
            Assert.True(app.Until(() => !checkIn.IsBusy && checkIn.Membership != null));
            Assert.Equal(25m, checkIn.Amount);
            // The time is set on the page's control, so it reaches the view model through the
            // binding; Single fails if the page holds more than one time picker.
            app.Host.Invoke(() => SignedInApp.Descendants(app.Host.CurrentPage).OfType<ValidatableTimePicker>().Single().NullableTime = new TimeSpan(10, 15, 0));
            // Zero visitors disables Continue; one is accepted with no errors; two means the
            // member plus a guest.
            app.Host.Invoke(() => checkIn.Quantity.Value = 0);
            Assert.False(((ICommand)checkIn.ContinueCommand).CanExecute(null));
            app.Host.Invoke(() => checkIn.Quantity.Value = 1); // the member alone
            Assert.Empty(checkIn.Quantity.Errors);
            app.Host.Invoke(() => checkIn.Quantity.Value = 2);
            Assert.True(app.Until(() => ((ICommand)checkIn.ContinueCommand).CanExecute(null)));
            app.Host.Invoke(() => ((ICommand)checkIn.ContinueCommand).Execute(null));
            Submit(app);
            // Check-in ends on the same centre page instance that was kept after check-out.
            Assert.Same(centre, app.WaitFor<CategoryViewModel>());
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Success | The business lounge check-in is complete.")));

            visits = OpenVisits(app, centre);
            Assert.True(app.Until(() => !visits.IsBusy && visits.FilteredBusinessLoungeVisits?.Count == 1));
            Assert.Equal(("Alice Smith", 2), (visits.FilteredBusinessLoungeVisits[0].ContactName, visits.FilteredBusinessLoungeVisits[0].NumberOfVisitors));
            // The last stored lounge visit is the new one: its contact, its visitor count of two
            // and the 10:15 time picked above.
            var stored = app.Backend.Store.Set("loungeVisits").Last();
            Assert.Equal(("a1b2c3d4-0001-4a5b-9c8d-111111111111", 2, new TimeSpan(10, 15, 0)), (stored.Str("contactId"), stored.Int("numberOfVisitors"), stored.Date("checkInDate").Value.TimeOfDay));
        }

        /// <summary>What the search box does: the text goes to FilterText, and the search runs with it.</summary>
        private static void Search(SignedInApp app, BookingSelectionViewModel list, string text) => app.Host.Invoke(() =>
        {
            // FilterText is set first, as typing in the box would; the command also receives the
            // text.
            list.FilterText = text;
            list.SearchCommand.Execute(text);
        });

        /// <summary>
        /// Selects the booking by id, continues, and waits until the details page has loaded its
        /// end time and shows no additional-fee error.
        /// </summary>
        private static BookingDetailsViewModel OpenBooking(SignedInApp app, BookingSelectionViewModel list, string id)
        {
            app.Host.Invoke(() => list.SelectBookingCommand.Execute(list.FilteredBookings.Single(booking => booking.Id == id)));
            // Continue is enabled only once the selection has been taken, so it is polled before
            // it runs.
            Assert.True(app.Until(() => list.ContinueCommand.CanExecute(null)));
            app.Host.Invoke(() => list.ContinueCommand.Execute(null));
            var details = app.WaitFor<BookingDetailsViewModel>();
            // Comparing with false fails on null as well as on true.
            Assert.True(app.Until(() => !details.IsBusy && details.BookingEndTime != null && details.HasAdditionalFeeError == false));
            return details;
        }

        /// <summary>Continue, then the confirmation's submit.</summary>
        private static void Confirm(SignedInApp app, BookingDetailsViewModel details)
        {
            app.Host.Invoke(() => ((ICommand)details.ContinueCommand).Execute(null));
            Submit(app);
        }

        /// <summary>The submit button of the confirmation dialog on top.</summary>
        private static void Submit(SignedInApp app)
        {
            // The last popup is the one on top; the wait ends once its BindingContext is a
            // confirmation dialog.
            Assert.True(app.Until(() => app.Host.Popups.LastOrDefault()?.BindingContext is ConfirmationDialogWithDescriptionViewModel));
            var dialog = (ConfirmationDialogWithDescriptionViewModel)app.Host.Popups.Last().BindingContext;
            app.Host.Invoke(() => ((ICommand)dialog.SubmitCommand).Execute(null));
            // The result of Pump is not checked, so a dialog that stays open surfaces in the
            // test's next wait.
            app.Host.Pump(() => !app.Host.Popups.Any(), SignedInApp.Wait);
        }

        /// <summary>From the centre's menu: Receive a visitor, then the lounge visitors.</summary>
        private static BusinessLoungeVisitsViewModel OpenVisits(SignedInApp app, CategoryViewModel centre)
        {
            // Goes through the centre page's item list that the caller kept, not through the
            // flyout.
            app.Host.Invoke(() => centre.SelectedItem = centre.Items.Single(item => item.Title == "ReceiveAVisitor"));
            var menu = app.WaitFor<NavigationItemViewModel>();
            app.Host.Invoke(() => menu.SelectedItem = menu.Children.Single(item => item.Title == "BusinessLoungeVisits"));
            return app.WaitFor<BusinessLoungeVisitsViewModel>();
        }

        /// <summary>
        /// Reads the raw record from the server's "bookings" set by id, bypassing the client.
        /// </summary>
        private static System.Text.Json.Nodes.JsonObject Booking(SignedInApp app, string id) => app.Backend.Store.Find("bookings", id);
    }
}
