/*
 * End-to-end tests of the meeting-room and inventory calendar pages against the stub server. Each
 * page loads its spaces and bookings asynchronously, so every check polls until the page is no
 * longer busy. Rows flattens the grid into one readable string per booking, which lets the tests
 * compare a whole day at once. Changing the date, the period or the filters reloads the grid. A
 * booking's details page posts centre notes back to the booking stored in the stub.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>The meeting-room and inventory calendars: the centre's spaces by time with the server's bookings.</summary>
    [Collection("Forms")]
    public class CentreCalendarTests
    {
        [Fact]
        public async Task TheMeetingRoomCalendarShowsTheDaysBookingsAndACommentIsPostedToOne()
        {
            await using var app = await SignedInApp.StartAsync();
            // Opening the MeetingRoomCalendar item of the Centre category applies a single
            // MeetingRoom filter.
            var calendar = app.Open<InventoryCalendarViewModel>("Centre", "MeetingRoomCalendar");
            Assert.Equal("Meeting room calendar", calendar.Title);
            Assert.True(app.Until(() => !calendar.IsBusy && calendar.InventoriesToShow?.Count > 0));
            Assert.Equal("MeetingRoom", Assert.Single(calendar.FiltersApplied).Name);
            // Today's bookings in row order, each written as space, sale id and company.
            Assert.Equal(new[] { "Thames Room: S-610001 Northwind Traders Ltd", "Tower Room: S-610002 Contoso Consulting" }, Rows(calendar));

            // Tomorrow's bookings, then back to today.
            app.Host.Invoke(() => calendar.SelectedDate = DateTime.Today.AddDays(1));
            // The date is set first, and then ChangeDateCommand runs to load that day.
            app.Host.Invoke(() => ((ICommand)calendar.ChangeDateCommand).Execute(null));
            Assert.True(app.Until(() => !calendar.IsBusy && Rows(calendar).Contains("Thames Room: S-610009 Northwind Traders Ltd")));
            app.Host.Invoke(() => ((ICommand)calendar.GoToTodayCommand).Execute(null));
            Assert.True(app.Until(() => !calendar.IsBusy && Rows(calendar).Contains("Thames Room: S-610001 Northwind Traders Ltd")));

            // Picks the grid cell of booking S-610001 from today's rows.
            var cell = calendar.InventoriesToShow.SelectMany(row => row.GridItems).OfType<GridItemBookingDetails>().Single(item => item.BookingDetails.BookingId == "S-610001");
            // The booking is selected first because NavigateToBookingDetailsCommand runs without a
            // parameter.
            app.Host.Invoke(() => calendar.SelectBookingCommand.Execute(cell.BookingDetails));
            app.Host.Invoke(() => ((ICommand)calendar.NavigateToBookingDetailsCommand).Execute(null));
            var details = app.WaitFor<CalendarBookingDetailsViewModel>();
            // The details load after navigation, and the contact being set marks them as loaded.
            Assert.True(app.Until(() => details.Contact != null));
            Assert.Equal("Northwind Traders Ltd (Alice Smith)", details.CompanyTitle);
            Assert.Equal("Please set up the screen", details.ClientNotes);
            // Notes made only of whitespace cannot be saved; real text enables saving.
            app.Host.Invoke(() => details.CentreNotes = "  ");
            Assert.False(details.CanSaveNotes);
            app.Host.Invoke(() => details.CentreNotes = "Projector booked");
            Assert.True(details.CanSaveNotes);
            app.Host.Invoke(() => details.SaveNotesCommand.Execute(null));
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Success | The comment has been saved.")));
            // The stub stores the note in the booking's extendedData under the key CentreNotes.
            // The booking is found by 610001, without the S- prefix shown on the calendar.
            var notes = app.Backend.Store.Find("bookings", "610001").Objs("extendedData").Single(entry => entry.Str("Key") == "CentreNotes");
            Assert.Equal("Projector booked", notes.Str("Value"));
        }

        [Fact]
        public async Task TheInventoryCalendarOfAChosenCentreShowsItsSpacesAndFiltersThem()
        {
            await using var app = await SignedInApp.StartAsync();
            app.WaitFor<HomePageViewModel>();
            // Reaches the Centre category from the menu, then chooses another centre through its
            // picker.
            app.Host.Invoke(() => app.Host.Menu.ChangeCategoryCommand.Execute("Centre"));
            var centre = app.WaitFor<CategoryViewModel>();
            app.Host.Invoke(() => centre.PickerCommand.Execute(null));
            app.ChooseCentre("Canary Wharf");
            // Choosing a centre returns to the same category page, now with the new centre as its
            // context.
            Assert.Same(centre, app.WaitFor<CategoryViewModel>());
            Assert.True(app.Until(() => centre.Context?.Title == "Canary Wharf"));
            app.Host.Invoke(() => centre.SelectedItem = centre.Items.Single(item => item.Title == "InventoryCalendar"));
            var calendar = app.WaitFor<InventoryCalendarViewModel>();
            Assert.Equal("Inventory calendar", calendar.Title);
            Assert.True(app.Until(() => !calendar.IsBusy && calendar.InventoriesToShow?.Count == 3));
            Assert.Equal(new[] { "Canary Room", "Parking Bay C1", "Suite 12" }, Rows(calendar));
            // The inventory request carries the chosen centre's location number, 1002, as a query
            // pair.
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/inventories/api/v1/inventory" && entry.Query.Contains("query.locationNumbers=1002"));

            // Yesterday's meeting.
            app.Host.Invoke(() => ((ICommand)calendar.ChangePeriodCommand).Execute("-1"));
            // Going back one period shows the previous day's meeting in the Canary Room.
            Assert.True(app.Until(() => !calendar.IsBusy && Rows(calendar).Contains("Canary Room: S-610007 Fabrikam Holdings")));

            // Meeting rooms only.
            app.Host.Invoke(() => calendar.OpenCalendarFiltersCommand.Execute(null));
            Assert.True(app.Until(() => app.Host.Popups.LastOrDefault()?.BindingContext is CalendarAvailabilityFilterViewModel));
            var filter = (CalendarAvailabilityFilterViewModel)app.Host.Popups.Last().BindingContext;
            app.Host.Invoke(() =>
            {
                // All is switched off before MeetingRoom is picked, so the filter applies that
                // option alone.
                filter.AllSwitch.IsSelected = false;
                filter.Options.Single(option => option.Name == "MeetingRoom").IsSelected = true;
                ((ICommand)filter.ApplyCommand).Execute(null);
            });
            // Applying closes the popup and reloads the grid, leaving only the Canary Room.
            Assert.True(app.Until(() => !app.Host.Popups.Any() && calendar.InventoriesToShow.Count == 1));
            Assert.Equal(new[] { "Canary Room: S-610007 Fabrikam Holdings" }, Rows(calendar));
            Assert.Equal(new[] { "MeetingRoom" }, calendar.FiltersApplied.Select(option => option.Name));
        }

        /// <summary>"Space: sale id company" per booking shown, or the space alone when it has none.</summary>
        private static List<string> Rows(InventoryCalendarViewModel calendar) => calendar.InventoriesToShow.SelectMany(row =>
        {
            // Each booking cell becomes one string, and a space with no bookings gives its name
            // alone.
            var bookings = row.GridItems.OfType<GridItemBookingDetails>().Select(item => $"{row.HeaderObject.InventoryName}: {item.BookingDetails.BookingId} {item.BookingDetails.CompanyName}").ToList();
            return bookings.Any() ? bookings : new List<string> { row.HeaderObject.InventoryName };
        }).ToList();
    }
}
