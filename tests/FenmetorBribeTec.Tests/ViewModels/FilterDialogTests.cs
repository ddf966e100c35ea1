/*
 * Drives three filter dialog view models the way a screen would. Each test sets fields and reads
 * the chips that GetFilters or GetOptionFilters build from whatever differs from the defaults. It
 * then removes chips one at a time, checking that each removal resets only its own field, and then
 * all at once. The meeting-room and date dialogs are also checked for ClearCommand, which both
 * resets and runs ApplyCommand. The availability dialog is checked for its All option staying in
 * step with the individual types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.ViewModels
{
    /// <summary>
    /// The filters the dialogs hand back to their screens: meeting-room bookings, the
    /// availability calendars and the tickets' date range.
    /// </summary>
    public class FilterDialogTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own RecordingUi.
        /// </summary>
        private readonly RecordingUi _ui = new RecordingUi();

        [Fact]
        public async Task MeetingRoomFilterGivesAChipPerChangedRuleAndResetsEachToTheDefault()
        {
            var navigation = new NavigationServiceFake();
            var dialog = new MeetingRoomFilterDialogViewModel(new FormatSourceFactory(), _ui, navigation);
            // Single both picks the rule and requires exactly one non-default rule; with a second
            // one it would throw.
            var latestFirst = dialog.SortingRules.Single(x => !x.IsDefault);

            // The default rule puts the earliest booking first.
            var bookings = new List<Booking> { new Booking { StartTime = new TimeSpan(11, 0, 0) }, new Booking { StartTime = new TimeSpan(8, 0, 0) } };
            // The list starts latest first (11:00, then 8:00), so the default rule has to reorder
            // it to put 8:00 first, and the other rule has to put 11:00 back at the front.
            bookings.Sort(dialog.SelectedSortingRule.Rule);
            Assert.Equal(new TimeSpan(8, 0, 0), bookings[0].StartTime);
            bookings.Sort(latestFirst.Rule);
            Assert.Equal(new TimeSpan(11, 0, 0), bookings[0].StartTime);

            // Midnight and the default rule are no filter; a cleared time picker means midnight.
            Assert.Empty(dialog.GetFilters());
            dialog.StartTime.Value = null;
            Assert.Equal(TimeSpan.Zero, dialog.StartTime.Value);

            dialog.StartTime.Value = new TimeSpan(9, 30, 0);
            dialog.SelectedSortingRule = latestFirst;
            var chips = dialog.GetFilters().ToList();
            // Chips come time first, then sort rule; the time chip reads "From: " plus hh:mm, and
            // the rule chip carries the value shown here as it stands.
            Assert.Equal(new[] { "From: 09:30", "SortByStartTimeLatestFirst" }, chips.Select(c => c.Value));

            // Removing the time chip puts only the time back to midnight; the chosen rule is left
            // as it was.
            dialog.RemoveFilter(chips[0]);
            Assert.Equal(TimeSpan.Zero, dialog.StartTime.Value);
            Assert.Same(latestFirst, dialog.SelectedSortingRule);
            dialog.RemoveFilter(chips[1]);
            Assert.True(dialog.SelectedSortingRule.IsDefault);

            dialog.StartTime.Value = new TimeSpan(14, 0, 0);
            dialog.SelectedSortingRule = latestFirst;
            // RemoveFilters resets both fields in one call, so no chip remains.
            dialog.RemoveFilters();
            Assert.Empty(dialog.GetFilters());

            // Clear resets and applies at once; without an apply command it closes the dialog.
            var applied = 0;
            dialog.StartTime.Value = new TimeSpan(14, 0, 0);
            // The counting command shows that Clear runs apply exactly once.
            dialog.ApplyCommand = new AsyncCommand(() => { applied++; return Task.CompletedTask; });
            await dialog.ClearCommand.ExecuteAsync();
            Assert.Equal(1, applied);
            Assert.Empty(dialog.GetFilters());

            var closed = false;
            // Showing the dialog through the navigation fake hands it the close callback, which
            // the next Clear is expected to call because ApplyCommand is null.
            navigation.TryDisplayDialogWithContent("icon", "Filter", dialog, () => closed = true);
            dialog.ApplyCommand = null;
            await dialog.ClearCommand.ExecuteAsync();
            Assert.True(closed);
        }

        [Fact]
        public void AvailabilityFilterKeepsAllInStepWithTheTypesAndChipsOnlyWhatIsNarrowed()
        {
            // All four type options start selected, which is the state with nothing narrowed.
            var all = new Option(null, "All", "All") { IsSelected = true };
            var office = new Option(null, "Office", "Office") { IsSelected = true };
            var meetingRoom = new Option(null, "MeetingRoom", "Meeting room") { IsSelected = true };
            var parking = new Option(null, "Parking", "Parking") { IsSelected = true };
            // Daily gets an extra true argument and the test expects it to be the selected view
            // type at the start.
            var daily = new Option(null, "Daily", "Daily", true);
            var monthly = new Option(null, "Monthly", "Monthly");
            var dialog = new CalendarAvailabilityFilterViewModel(new[] { all, office, meetingRoom, parking }, new[] { daily, monthly }, TelemetryEventId.FilterApplyInventoryCalendarButton);

            Assert.Same(daily, dialog.SelectedViewType);
            Assert.Empty(dialog.GetOptionFilters());

            // Deselecting one type drops All and leaves the two still selected types as chips, in
            // list order; All gives no chip of its own.
            office.IsSelected = false;
            Assert.False(all.IsSelected);
            Assert.Equal(new[] { meetingRoom, parking }, dialog.GetOptionFilters());

            // Selecting the last missing type turns All back on.
            office.IsSelected = true;
            Assert.True(all.IsSelected);

            // Turning All off deselects every type, so the chips that follow hold only what is
            // picked afterwards.
            all.IsSelected = false;
            Assert.All(new[] { office, meetingRoom, parking }, x => Assert.False(x.IsSelected));
            meetingRoom.IsSelected = true;
            dialog.SelectedViewType = monthly;
            // Type chips come before the view-type chip, and a view type other than Daily is
            // chipped.
            Assert.Equal(new[] { meetingRoom, monthly }, dialog.GetOptionFilters());

            // Removing the view-type chip falls back to Daily; removing a type chip deselects that
            // type.
            dialog.RemoveOptionFilter(monthly);
            Assert.Same(daily, dialog.SelectedViewType);
            dialog.RemoveOptionFilter(meetingRoom);
            Assert.False(meetingRoom.IsSelected);

            parking.IsSelected = true;
            dialog.SelectedViewType = monthly;
            // RemoveFilters reselects All and every type and restores Daily, which leaves no
            // chips.
            dialog.RemoveFilters();
            Assert.All(new[] { all, office, meetingRoom, parking }, x => Assert.True(x.IsSelected));
            Assert.Same(daily, dialog.SelectedViewType);
            Assert.Empty(dialog.GetOptionFilters());
        }

        /// <summary>
        /// Builds the expected chip date for a day in March 2026 in the dd-MMM-yyyy pattern, with
        /// the current culture's month names.
        /// </summary>
        private static string Day(int day) => new DateTime(2026, 3, day).ToString("dd-MMM-yyyy");

        [Fact]
        public async Task DateFilterChipsTheSetDatesAndChecksTheirOrder()
        {
            var dialog = new DateFilterViewModel(new FormatSourceFactory(), _ui);
            // To is set first and From after it, so the cross-check has to be evaluated again
            // after From changes, not only when To is set.
            dialog.ToDate = new DateTime(2026, 3, 1);
            dialog.FromDate = new DateTime(2026, 3, 10);

            // "To" before "From" is refused on the "to" field, which keeps Apply disabled.
            Assert.False(dialog.ToDateValidatable.IsValid);
            Assert.Contains("DateCrossValidationMessage", dialog.ToDateValidatable.Errors);

            // Moving To after From (10 to 20 March) clears the error without touching From.
            dialog.ToDate = new DateTime(2026, 3, 20);
            Assert.True(dialog.ToDateValidatable.IsValid);
            var chips = dialog.GetFilters().ToList();
            // Chips come From first, then To, each with the date text that Day builds.
            Assert.Equal(new[] { "From: " + Day(10), "To: " + Day(20) }, chips.Select(c => c.Value));

            // Removing the From chip clears only From; To and its chip stay.
            dialog.RemoveFilter(chips[0]);
            Assert.Null(dialog.FromDate);
            Assert.Equal(new DateTime(2026, 3, 20), dialog.ToDate);
            Assert.Equal(new[] { "To: " + Day(20) }, dialog.GetFilters().Select(c => c.Value));

            dialog.FromDate = new DateTime(2026, 3, 2);
            // RemoveFilters clears both dates in one call.
            dialog.RemoveFilters();
            Assert.Null(dialog.FromDate);
            Assert.Null(dialog.ToDate);
            Assert.Empty(dialog.GetFilters());

            var applied = 0;
            dialog.FromDate = new DateTime(2026, 3, 2);
            dialog.ApplyCommand = new AsyncCommand(() => { applied++; return Task.CompletedTask; });
            // Clear wipes the From date that was set and runs the counting apply command once.
            await dialog.ClearCommand.ExecuteAsync();
            Assert.Equal(1, applied);
            Assert.Empty(dialog.GetFilters());
        }
    }
}
