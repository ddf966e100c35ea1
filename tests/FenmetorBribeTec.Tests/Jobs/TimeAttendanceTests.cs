/*
 * Walks Personal → TimeAttendance and its pages against the stub backend. Records are seeded
 * straight into the backend store under its Gate lock, and pages are opened through the flyout.
 * Results are checked in the view models and in the store or request journal. The tests cover the
 * entitlements overview and weekly activity, registering and changing today's status, team status
 * grouping, paging of time-off requests, and booking full and part days. The private helpers set
 * booking inputs, read back stored absences and today's day status, and tap status buttons by
 * automation id.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>Personal → TimeAttendance and its pages.</summary>
    [Collection("Forms")]
    public class TimeAttendanceTests
    {
        [Fact]
        public async Task TheOverviewShowsTheEntitlementsUpdateAndMyActivityListsTheWeeksClockEntries()
        {
            await using var app = await SignedInApp.StartAsync();
            // A clock-in on the first day of this week (the centre opens Monday to Friday), and one on last week's Wednesday.
            var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            // Monday is Today minus (DayOfWeek + 6) % 7 days: Sunday (0) gives 6, Monday (1) gives
            // 0 and Wednesday (3) gives 2.
            lock (app.Backend.Store.Gate)
            {
                // Monday plus 8.9 hours is 08:54 on this Monday, and Monday minus 5 days plus 9.5
                // hours is the previous Wednesday at 09:30. The asserts below look for exactly
                // those two times.
                foreach (var (id, time) in new[] { ("90", monday.AddHours(8.9)), ("91", monday.AddDays(-5).AddHours(9.5)) })
                {
                    // Both dates are written in the sortable "s" format (yyyy-MM-ddTHH:mm:ss), and
                    // the user id is the signed-in user's.
                    app.Backend.Store.Set("dayStatuses").Add(new JsonObject
                    {
                        ["Id"] = "DS-" + id, ["internalUserId"] = "91001", ["internalManagerUserId"] = "91000", ["dayStatusTypeId"] = "1000", ["confirmationStatusId"] = "1000",
                        ["createDate"] = time.ToString("s"), ["StatusDate"] = time.ToString("s"), ["timeStamp"] = "AAAAAAAI" + id
                    });
                }
            }

            // The children and the last update of the entitlements (next year's rows were edited last).
            var overview = app.Open<TimeAttendanceNavigationItemViewModel>("Personal", "TimeAttendance");
            // The children are checked in display order.
            Assert.Equal(new[] { "MyStatus", "MyActivity", "MyTeamStatus", "ViewTimeOff", "BookTimeOff" }, overview.Children.Select(item => item.Title));
            // Entitlements load after the page appears, so this waits for them before
            // LastDataUpdate is read.
            Assert.True(app.Until(() => overview.HasEntitlementsInfo));
            // The update date is written as day, abbreviated month and year, so next year's rows
            // give 01-Jan followed by that year.
            Assert.StartsWith($"01-Jan-{DateTime.Today.Year + 1}", overview.LastDataUpdate);

            // This week's days, the clock-in under its day; then last week.
            app.Host.Invoke(() => overview.SelectedItem = overview.Children.Single(item => item.Title == "MyActivity"));
            var activity = app.WaitFor<MyActivityViewModel>();
            Assert.True(app.Until(() => activity.Activities != null));
            // The first listed day is this Monday, and its entries include 08:54, that is, 8.9
            // hours as 8 hours 54 minutes.
            Assert.Equal(monday, activity.Activities.First().Date.Date);
            Assert.Contains(new TimeSpan(8, 54, 0), activity.Activities.First().DailyActivities.SelectMany(entry => entry.Times));

            // Index 1 switches to the previous week. The list is replaced, so the wait checks that
            // its first date is the Monday before.
            app.Host.Invoke(() => activity.SelectedIndex = 1);
            Assert.True(app.Until(() => activity.Activities?.First().Date.Date == monday.AddDays(-7)));
            // 09:30 is the 9.5-hour clock-in, listed under last week's Wednesday rather than its
            // Monday.
            Assert.Contains(new TimeSpan(9, 30, 0), activity.Activities.Single(day => day.Date.Date == monday.AddDays(-5)).DailyActivities.SelectMany(entry => entry.Times));
            // The fetch for last week carries that Monday as startDate in yyyy-MM-dd form.
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/attendance/api/v1/daily-status/me" && entry.Query.Contains("startDate=" + monday.AddDays(-7).ToString("yyyy-MM-dd")));
        }

        [Fact]
        public async Task MyStatusIsRegisteredThenChangedAndSickOpensBookTimeOff()
        {
            await using var app = await SignedInApp.StartAsync();
            var status = app.Open<MyStatusViewModel>("Personal", "TimeAttendance", "MyStatus");

            // AtWork should store day status type 1000 for today, and Sick should store 3000. Each
            // tap is checked in the store, and the second replaces the first for the same day.
            Tap(app, "AtWorkButton");
            Assert.True(app.Until(() => status.AtWork.IsSelected));
            Assert.Equal("1000", TodaysStatus(app)?.Str("dayStatusTypeId"));

            Tap(app, "SickButton");
            Assert.True(app.Until(() => status.Sick.IsSelected && !status.AtWork.IsSelected));
            Assert.Equal("3000", TodaysStatus(app)?.Str("dayStatusTypeId"));
            app.WaitFor<BookTimeOffViewModel>(); // no sick leave booked for today
        }

        [Fact]
        public async Task ADeniedSickRequestForTodayRegistersNoStatus()
        {
            await using var app = await SignedInApp.StartAsync();
            lock (app.Backend.Store.Gate)
            {
                // Today at midnight in "s" form, used for the start, end and creation dates and
                // for the daily duration.
                var today = DateTime.Today.ToString("s");
                // A one-day sick absence for today with absenceStatusId "4". On load, the status
                // page must neither register a status for today nor mark Sick.
                app.Backend.Store.Set("absences").Add(new JsonObject
                {
                    ["id"] = "AB-DENIED", ["internalUserId"] = "91001", ["absenceSetId"] = "GB", ["absenceTypeId"] = "SCK", ["absenceReasonId"] = "SCK01", ["absenceStatusId"] = "4",
                    ["absenceStartDate"] = today, ["absenceEndDate"] = today, ["createDate"] = today, ["totalAbsenceDays"] = 1, ["totalAbsenceHours"] = 9,
                    ["absenceDailyDuration"] = new JsonArray(new JsonObject { ["dailyDurationDay"] = today, ["dailyDurationStart"] = 8.0, ["dailyDurationEnd"] = 17.0 })
                });
            }

            var status = app.Open<MyStatusViewModel>("Personal", "TimeAttendance", "MyStatus");
            Assert.True(app.Until(() => !status.IsBusy));
            // An extra second of pumping gives a late status write time to reach the store before
            // it is checked.
            app.Host.Pump(TimeSpan.FromSeconds(1));
            Assert.Null(TodaysStatus(app));
            Assert.False(status.Sick.IsSelected);
        }

        [Fact]
        public async Task TeamStatusGroupsTheTeamWithTheServersStatusesAndSearchesAndSorts()
        {
            await using var app = await SignedInApp.StartAsync();
            var team = app.Open<TeamStatusViewModel>("Personal", "TimeAttendance", "MyTeamStatus");
            // Three groups are expected: the manager, the colleagues and the direct reports, as
            // the rows below show.
            Assert.True(app.Until(() => team.GroupedAndFilteredEmployeeStatuses.Count == 3));
            Assert.Contains("GET /users/api/v1/internalUsers/91001/team 200", app.Requests());
            Assert.Contains("GET /attendance/api/v1/daily-status/me/team 200", app.Requests());

            // The rows are read on the host thread as "group: name status".
            string[] Rows() => app.Host.Invoke(() => team.GroupedAndFilteredEmployeeStatuses
                .SelectMany(group => group.Select(row => $"{group.Name}: {row.EmployeeDetails.Name} {row.Status}")).ToArray());
            app.Host.Invoke(() => team.SelectedSortingRule = team.SortingRules.Single(rule => rule.Name == "Name"));
            // Sorting by name orders the rows within each group; the groups keep their own order.
            Assert.Equal(new[] { "Manager: Martin Clarke WORK", "Colleagues: Tom Baker HOME", "Direct reports: Liam Byrne WORK", "Direct reports: Priya Shah LEAVE" }, Rows());

            app.Host.Invoke(() => team.Filter = "pri");
            // Filtering on "pri" leaves one row. Until is used because the filtered list may
            // update after the setter.
            Assert.True(app.Until(() => Rows().SequenceEqual(new[] { "Direct reports: Priya Shah LEAVE" })));
        }

        [Fact]
        public async Task ViewTimeOffListsTheServersRequestsByYearAndLoadsMore()
        {
            await using var app = await SignedInApp.StartAsync();
            // 25 more days off last year: more than one page (20) of requests.
            var year = DateTime.Today.Year - 1;
            lock (app.Backend.Store.Gate)
            {
                // Adds 25 one-day leave absences on consecutive days from 1 March of last year,
                // with ids AB-900 to AB-924.
                for (var i = 0; i < 25; i++)
                {
                    var day = new DateTime(year, 3, 1).AddDays(i).ToString("s");
                    app.Backend.Store.Set("absences").Add(new JsonObject
                    {
                        ["id"] = $"AB-9{i:00}", ["internalUserId"] = "91001", ["absenceSetId"] = "GB", ["absenceTypeId"] = "VAC", ["absenceReasonId"] = "VAC01", ["absenceStatusId"] = "9",
                        ["absenceStartDate"] = day, ["absenceEndDate"] = day, ["createDate"] = day, ["totalAbsenceDays"] = 1, ["totalAbsenceHours"] = 9,
                        ["absenceDailyDuration"] = new JsonArray(new JsonObject { ["dailyDurationDay"] = day, ["dailyDurationStart"] = 8.0, ["dailyDurationEnd"] = 17.0 })
                    });
                }
            }

            var timeOff = app.Open<ViewTimeOffViewModel>("Personal", "TimeAttendance", "ViewTimeOff");
            // This turns true once the first page has arrived and more requests remain.
            Assert.True(app.Until(() => timeOff.HasMoreTimeOffRequests));
            // The year groups are expected newest first: next year, this year, then last year.
            Assert.Equal(new[] { $"{DateTime.Today.Year + 1}", $"{DateTime.Today.Year}", $"{year}" }, timeOff.GroupedTimeOffRequests.Select(group => group.Name).Distinct());
            // The number of last year's rows after the first page, which must stay under 25.
            var first = timeOff.GroupedTimeOffRequests.Single(group => group.Name == $"{year}").Count;

            // The page's list and the row it builds for a request.
            app.Host.Invoke(() =>
            {
                // The page's list must be visible and bound to the same grouped collection as the
                // view model.
                var list = app.Host.CurrentPage.FindByName<ListView>("GroupedTimeOff");
                Assert.True(list.IsVisible);
                Assert.Same(timeOff.GroupedTimeOffRequests, list.ItemsSource);
                // The row template is built by hand and bound to last year's last request, to
                // check its reason label and that its approved badge is visible.
                var row = (ViewCell)list.ItemTemplate.CreateContent();
                row.BindingContext = timeOff.GroupedTimeOffRequests.Single(group => group.Name == $"{year}").Last();
                var labels = SignedInApp.Descendants(row.View).OfType<Label>().ToList();
                Assert.Contains(labels, label => label.AutomationId == "AbsenceRequestReason" && label.Text == "Annual leave (1 day)");
                Assert.True(SignedInApp.Descendants(row.View).OfType<Frame>().Single(frame => frame.AutomationId == "ApprovedBadge").IsVisible);
            });

            // Counts the absence-list requests before loading more, to show that one extra request
            // fetches the rest.
            var asked = app.Requests().Count(request => request == "GET /attendance/api/v1/absences/me 200");
            app.Host.Invoke(() => ((ICommand)timeOff.LoadMoreTimeOffRequestsCommand).Execute(null));
            Assert.True(app.Until(() => !timeOff.HasMoreTimeOffRequests && !timeOff.IsBusy));
            // All 25 seeded absences are now in last year's group.
            Assert.Equal(25, timeOff.GroupedTimeOffRequests.Single(group => group.Name == $"{year}").Count);
            Assert.True(first < 25);
            Assert.Equal(asked + 1, app.Requests().Count(request => request == "GET /attendance/api/v1/absences/me 200"));
        }

        [Fact]
        public async Task BookingFullDaysAndPartDaysReachesTheServerAndViewTimeOffListsThem()
        {
            await using var app = await SignedInApp.StartAsync();
            var translator = app.Host.Resolve<ITranslator>();
            // The booking year is next year, which the entitlement checks below rely on.
            var year = DateTime.Today.Year + 1;
            var tuesday = new DateTime(year, 3, 9);
            // Moves forward from 9 March to the first Tuesday on or after it, so that Tuesday to
            // Thursday and the next Tuesday and Wednesday all fall on weekdays.
            while (tuesday.DayOfWeek != DayOfWeek.Tuesday)
            {
                tuesday = tuesday.AddDays(1);
            }

            // More days than remain of next year's entitlement: refused with its message, nothing sent.
            var book = app.Open<BookTimeOffViewModel>("Personal", "TimeAttendance", "BookTimeOff");
            // Tuesday plus 41 days covers 42 calendar days. The alert is the refusal, and the
            // journal must show no POST to the absences route.
            Choose(app, book, tuesday, tuesday.AddDays(41), allDay: true);
            app.Host.Invoke(() => ((ICommand)book.ContinueCommand).Execute(null));
            Assert.True(app.Until(() => app.Host.Lines.Contains($"alert: {translator.Translate("ErrorLabel")} | {translator.Translate("NotEnoughAvailableDaysHoursMessage")}")));
            Assert.DoesNotContain(app.Backend.Journal(), entry => entry.Method == "POST" && entry.Path == "/attendance/api/v1/absences");

            // Tuesday to Thursday, all day.
            Choose(app, book, tuesday, tuesday.AddDays(2), allDay: true);
            app.Host.Invoke(() => ((ICommand)book.ContinueCommand).Execute(null));
            var days = app.WaitFor<BookTimeOffPartialDaysViewModel>();
            // Tuesday to Thursday, all day, makes 3 days requested.
            Assert.Equal(3, days.Requested);
            app.Host.Invoke(() => ((ICommand)days.BookTimeOffCommand).Execute(null));
            Assert.True(app.Until(() => app.Host.Lines.Any(line => line.Contains("| A leave request for 3 day(s) starting"))));
            // Reads the stored absence back: 3 days, ending on the Thursday.
            var full = Booked(app, tuesday);
            Assert.Equal(3m, full.Dec("totalAbsenceDays"));
            Assert.Equal(tuesday.AddDays(2), full.Date("absenceEndDate")?.Date);

            // The next Tuesday and Wednesday, the first one in the morning only.
            book = PersonalSteps.Open<BookTimeOffViewModel>(app, "Personal", "TimeAttendance", "BookTimeOff");
            Choose(app, book, tuesday.AddDays(7), tuesday.AddDays(8), allDay: false);
            app.Host.Invoke(() => ((ICommand)book.ContinueCommand).Execute(null));
            days = app.WaitFor<BookTimeOffPartialDaysViewModel>();
            // Turning PM off on the first day halves it, so 0.5 + 1 gives 1.5 days requested.
            app.Host.Invoke(() => days.Days.First().PM = false);
            Assert.Equal(1.5f, days.Requested);
            app.Host.Invoke(() => ((ICommand)days.BookTimeOffCommand).Execute(null));
            Assert.True(app.Until(() => app.Host.Lines.Any(line => line.Contains("| A leave request for 1.5 day(s) starting"))));
            var part = Booked(app, tuesday.AddDays(7));
            Assert.Equal(1.5m, part.Dec("totalAbsenceDays"));
            // The first day's daily duration ends at 12, the morning only.
            Assert.Equal(12d, (double)part.Arr("absenceDailyDuration").OfType<JsonObject>().First().Dec("dailyDurationEnd"));

            // View time off lists both requests' days under next year.
            var timeOff = PersonalSteps.Open<ViewTimeOffViewModel>(app, "Personal", "TimeAttendance", "ViewTimeOff");
            // Waits until the second booking's last day is listed.
            Assert.True(app.Until(() => timeOff.GroupedTimeOffRequests.Any(group => group.Any(request => request.StartDate?.Date == tuesday.AddDays(8)))));
            var booked = timeOff.GroupedTimeOffRequests.Single(group => group.Name == $"{year}")
                .Where(request => request.StartDate >= tuesday && request.StartDate <= tuesday.AddDays(8))
                .Select(request => $"{request.StartDate:MM-dd} {request.AbsenceRequestLength} {request.Status}");
            // One row per day, newest first within next year: the five booked days, all Pending.
            // Index 1 is the second booking's first Tuesday, so it is half a day.
            Assert.Equal(new[] { tuesday.AddDays(8), tuesday.AddDays(7), tuesday.AddDays(2), tuesday.AddDays(1), tuesday }
                .Select((day, i) => $"{day:MM-dd} Annual leave ({(i == 1 ? "0.5" : "1")} day) Pending"), booked);
        }

        /// <summary>On the book time off page: next year, the default reason (annual leave), the dates and the all-day box.</summary>
        private static void Choose(SignedInApp app, BookTimeOffViewModel book, DateTime start, DateTime end, bool allDay)
        {
            // Waits for the reasons to load and the page to go idle, so the default reason is in
            // place before any input is set.
            Assert.True(app.Until(() => book.SelectedTimeOffReason != null && !book.IsBusy));
            app.Host.Invoke(() =>
            {
                // The year must match the start's year; Single fails if the page offers no such
                // year.
                book.SelectedYear = book.Years.Single(year => year.Value == start.Year);
                book.StartDate = start;
                book.EndDate = end;
                book.IsAllDay = allDay;
            });
        }

        /// <summary>
        /// Returns the absence stored for user 91001 that starts on that day. Single fails if the
        /// booking made none or more than one.
        /// </summary>
        private static JsonObject Booked(SignedInApp app, DateTime start)
        {
            lock (app.Backend.Store.Gate)
            {
                return app.Backend.Store.Set("absences").Single(absence => absence.Str("internalUserId") == "91001" && absence.Date("absenceStartDate")?.Date == start);
            }
        }

        /// <summary>
        /// Returns today's day status for user 91001, or null if there is none. Read under the Gate
        /// lock like every other store access here.
        /// </summary>
        private static JsonObject TodaysStatus(SignedInApp app)
        {
            lock (app.Backend.Store.Gate)
            {
                return app.Backend.Store.Set("dayStatuses").SingleOrDefault(status => status.Str("internalUserId") == "91001" && status.Date("StatusDate")?.Date == DateTime.Today);
            }
        }

        /// <summary>Taps the status button of that automation id on the page on top.</summary>
        private static void Tap(SignedInApp app, string automationId) => app.Host.Invoke(() =>
        {
            // Finds the single status button with that automation id and fires every
            // TapGestureRecognizer on it.
            var button = SignedInApp.Descendants(app.Host.CurrentPage).OfType<StatusButton>().Single(view => view.AutomationId == automationId);
            foreach (var tap in button.GestureRecognizers.OfType<TapGestureRecognizer>())
            {
                tap.SendTapped(button);
            }
        });
    }
}
