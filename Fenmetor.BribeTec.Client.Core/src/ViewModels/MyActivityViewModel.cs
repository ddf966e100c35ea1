/*
 * Loads the user's clock-in, lunch and clock-out entries for a chosen date range and turns them
 * into one display group per day. On navigation it first decides whether the employee is hourly
 * and which weekdays the home center works, then loads with filter option 0; later changes to
 * SelectedIndex reload on a background task. LoadActivities fetches every day in parallel and,
 * under a lock and a version check, hands the result to InitializeActivites. InitializeActivites
 * runs a fixed chain of merge steps over the shared _dailyActivities list for each day. Working
 * days with no entries then get empty groups, and the groups are ordered by date.
 */
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class MyActivityViewModel : BaseViewModel
    {
        /// <summary>
        /// Weekdays the home center is open, in Sunday-to-Saturday enum order. Its first entry is
        /// taken as the first day of the week, and it must be filled by InitializeCenterWorkingDays
        /// before any filter runs.
        /// </summary>
        private List<DayOfWeek> centerWorkingDays;
        private List<DailyAcitivityGroup> _activities;
        private int _selectedIndex;
        private bool _isHourlyEmployee;
        /// <summary>
        /// Scratch list for the day being processed. Each merge step in InitializeActivites reads
        /// it and may replace it, so the steps only work in the order they are called there.
        /// </summary>
        private List<Activity> _dailyActivities;
        /// <summary>
        /// Serializes applying a finished load, so two loads never build Activities at the same
        /// time.
        /// </summary>
        private readonly object _initializeLock = new object();
        /// <summary>
        /// Incremented at the start of every load. A load only applies its results if no newer load
        /// has started meanwhile.
        /// </summary>
        private int _loadVersion;

        public MyActivityViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService) : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            Category = CategoryType.Activity;
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.MyActivity;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.MyActivity;
        
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                // Only a real change starts a reload. It runs on a thread-pool task and is not
                // awaited, so quick changes can overlap; the version check in LoadActivities keeps
                // only the latest.
                if (SetProperty(ref _selectedIndex, value))
                {
                    Task.Run(async () =>
                    {
                        await FilterActivities(_selectedIndex).ConfigureAwait(false);
                    });
                }
            }
        }

        public List<DailyAcitivityGroup> Activities
        {
            get
            {
                return _activities;
            }

            set
            {
                SetProperty(ref _activities, value);
            }
        }

        public bool IsHourlyEmployee
        {
            get
            {
                return _isHourlyEmployee;
            }

            set
            {
                SetProperty(ref _isHourlyEmployee, value);
            }
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            // Order matters: the hourly flag decides which placeholder rows the merge steps add,
            // and the working days are needed to compute week starts and to pad empty days.
            await LoadEntitlements().ConfigureAwait(false);
            await InitializeCenterWorkingDays().ConfigureAwait(false);
            await FilterActivities(0).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the week start date
        /// </summary>
        /// <param name="dt">specific date in week</param>
        /// <param name="firstDayOfWeek">first working day of the week</param>
        private static DateTime GetsStartDateOfWeek(DateTime dt, DayOfWeek firstDayOfWeek)
        {
            // Days to step back to reach the first working day. Wednesday with a Monday start
            // gives (7 + 2) % 7 = 2; Sunday gives (7 - 1) % 7 = 6, the Monday before. Adding 7
            // keeps the value non-negative.
            var diff = (7 + (dt.DayOfWeek - firstDayOfWeek)) % 7;
            return dt.AddDays(-1 * diff).Date;
        }

        private static int GetPosition(DayStatus dayStatus)
        {
            // Sort rank for a day's rows: clock-in 1, lunch 2, return from lunch 3, clock-out 4.
            // Any other status ranks 0 and sorts first.
            switch (dayStatus)
            {
                case DayStatus.ConfirmedClockIn:
                case DayStatus.UnidentifiedClockIn:
                    return 1;

                case DayStatus.FinishedLunch:
                case DayStatus.LunchStarted:
                    return 2;

                case DayStatus.ReturnFromLunch:
                    return 3;

                case DayStatus.ClockedOut:
                case DayStatus.UnidentifiedClockOut:
                    return 4;

                default:
                    return 0;
            }
        }

        private async Task LoadEntitlements()
        {
            var entitlements = await ManagerService.GetEntitlements(DateTime.Today, 0, 1).ConfigureAwait(false);
            // Prefers the entitlement of type "VAC" and falls back to the first one. A null or
            // empty result leaves no entitlement.
            var absenceEntitlements = entitlements?.FirstOrDefault(x => x.Type == "VAC") ?? entitlements?.FirstOrDefault();
            // Only a unit type of "H" marks the employee as hourly. Otherwise the flag is false,
            // including when nothing was found.
            IsHourlyEmployee = absenceEntitlements != null && absenceEntitlements.UnitType == "H";
        }

        private async Task FilterActivities(int filterOption)
        {
            DateTime startDate = default;
            DateTime endDate = default;
            // The integer is cast to ActivityFilterOptions. A value matching no case leaves both
            // dates at default, so only that single day is requested.
            switch ((ActivityFilterOptions)filterOption)
            {
                case ActivityFilterOptions.ThisWeek:
                    // If the center has no working days, FirstOrDefault yields Sunday as the week
                    // start.
                    startDate = GetsStartDateOfWeek(DateTime.Today, centerWorkingDays.FirstOrDefault());
                    // Six days inclusive, for example Monday through Saturday.
                    endDate = startDate.AddDays(5);
                    break;
                case ActivityFilterOptions.LastWeek:
                    var lastWeekDay = DateTime.Today.AddDays(-7);
                    startDate = GetsStartDateOfWeek(lastWeekDay, centerWorkingDays.FirstOrDefault());
                    endDate = startDate.AddDays(5);
                    break;
                case ActivityFilterOptions.Last14Days:
                    var sevenDaysAgo = DateTime.Today.AddDays(-7);
                    startDate = GetsStartDateOfWeek(sevenDaysAgo, centerWorkingDays.FirstOrDefault());
                    // With a Monday start, this spans last week's Monday to this week's Saturday,
                    // 12 days apart. InitializeActivitiesForAllDays then treats the range as two
                    // weeks.
                    endDate = GetsStartDateOfWeek(DateTime.Today, centerWorkingDays.FirstOrDefault()).AddDays(5);
                    break;
            }

            await LoadActivities(startDate, endDate).ConfigureAwait(false);
        }

        private async Task LoadActivities(DateTime startDate, DateTime endDate)
        {
            try
            {
                // Taken before any await, so the check below can tell whether a later load has
                // started since.
                var version = Interlocked.Increment(ref _loadVersion);
                await SetIsBusy(true).ConfigureAwait(false);
                // Clears the backing field directly, bypassing SetProperty in the Activities
                // setter.
                _activities = null;
                // One request per day, inclusive of both ends (six for a single week). The
                // requests run concurrently and are flattened into one sequence.
                var activitiesDto = (await Task.WhenAll(Enumerable.Range(0, (endDate - startDate).Days + 1)
                    .Select(day => ManagerService.GetDayStatusEntries(startDate.AddDays(day))))).SelectMany(day => day);
                var activities = new ObservableCollection<Activity>(activitiesDto.Select(x => Activity.FromDto(x)));
                lock (_initializeLock)
                {
                    // A load overtaken by a newer version drops its results without a message.
                    if (version == Volatile.Read(ref _loadVersion))
                    {
                        InitializeActivites(activities.ToList(), startDate, endDate);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from the requests or the grouping, is tracked and shown as
                // a translated dialog. The busy flag is still cleared in finally.
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                                                   Translator.Translate("ErrorOccurred"),
                                                   Translator.Translate("Ok"));
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private void InitializeActivites(List<Activity> activities, DateTime startDate, DateTime endDate)
        {
            // Groups by the Date value. Each group's date is then cut to midnight for display.
            var dailyGrouping = activities.GroupBy(x => x.Date);
            var weekActivities = new List<DailyAcitivityGroup>();
            foreach (var day in dailyGrouping)
            {
                // The steps below work on this shared field. Each can replace the list, so the
                // final list is read back after them.
                _dailyActivities = day.ToList();
                var activityGroup = new DailyAcitivityGroup
                {
                    Date = day.Key.Date
                };

                // Passes a separate copy, so the out-of-office entry kept by
                // RemoveOutOfOfficeStatus is found in the day's original order.
                RemoveOutOfOfficeStatus(day.ToList());

                GroupAtWorkStatus();

                GroupByClockOutStatus();

                GenerateLunchStatus();

                // This step runs after the last sort, so a placeholder it adds stays at the end of
                // the list.
                GenerateReturnFromLunchStatus();

                activityGroup.DailyActivities = _dailyActivities;

                weekActivities.Add(activityGroup);
            }

            // Assigned through the property setter, unlike the reset of the field in
            // LoadActivities.
            Activities = InitializeActivitiesForAllDays(weekActivities, startDate, endDate);
        }

        private void RemoveOutOfOfficeStatus(List<Activity> activities)
        {
            var outOfOfficeCounts = activities.Count(x => x.DayStatus == DayStatus.OutOfOfficeIn || x.DayStatus == DayStatus.OutOfOfficeOut);
            // Out-of-office entries are all dropped when the day also has a ClockedIn or
            // ConfirmedClockIn entry.
            if (outOfOfficeCounts > 0 && _dailyActivities.Any(x => x.DayStatus == DayStatus.ConfirmedClockIn || x.DayStatus == DayStatus.ClockedIn))
            {
                _dailyActivities.RemoveAll(x => x.DayStatus == DayStatus.OutOfOfficeIn || x.DayStatus == DayStatus.OutOfOfficeOut);
            }
            else if (outOfOfficeCounts > 1)
            {
                // Otherwise two or more out-of-office entries collapse into the first one, which
                // is appended at the end. A single entry is left as it is.
                _dailyActivities.RemoveAll(x => x.DayStatus == DayStatus.OutOfOfficeIn || x.DayStatus == DayStatus.OutOfOfficeOut);
                _dailyActivities.Add(activities.FirstOrDefault(x => x.DayStatus == DayStatus.OutOfOfficeIn || x.DayStatus == DayStatus.OutOfOfficeOut));
            }
        }

        private void GenerateLunchStatus()
        {
            // Hourly employees always get a lunch row. An empty FinishedLunch placeholder is added
            // when the day has none and is then merged like a real entry below.
            if (!_dailyActivities.Any(x => x.DayStatus == DayStatus.LunchStarted || x.DayStatus == DayStatus.FinishedLunch) && IsHourlyEmployee)
            {
                _dailyActivities.Add(new Activity
                {
                    DayStatus = DayStatus.FinishedLunch,
                    Times = new List<TimeSpan?>(),
                    Position = GetPosition(DayStatus.FinishedLunch),
                });
            }

            var lunchActivities = _dailyActivities.Where(x => x.DayStatus == DayStatus.LunchStarted || x.DayStatus == DayStatus.FinishedLunch).ToList();
            // Built even from an empty list, but only added when there was at least one lunch
            // entry.
            var lunch = GroupByLunchStatus(lunchActivities);
            _dailyActivities.RemoveAll(x => x.DayStatus == DayStatus.LunchStarted || x.DayStatus == DayStatus.FinishedLunch);
            if (lunchActivities.Any())
            {
                _dailyActivities.Add(lunch);
            }
            // OrderBy is stable, so rows with equal position keep their relative order.
            _dailyActivities = _dailyActivities.OrderBy(x => x.Position).ToList();
        }

        private void GenerateReturnFromLunchStatus()
        {
            // Hourly employees get an empty ReturnFromLunch row when the day has none.
            if (!_dailyActivities.Any(x => x.DayStatus == DayStatus.ReturnFromLunch) && IsHourlyEmployee)
            {
                _dailyActivities.Add(new Activity
                {
                    DayStatus = DayStatus.ReturnFromLunch,
                    Times = new List<TimeSpan?>(),
                    Position = GetPosition(DayStatus.ReturnFromLunch),
                });
            }
        }

        private void GroupAtWorkStatus()
        {
            // For hourly employees with several clock-ins, the later ones become a
            // return-from-lunch row. Otherwise several unidentified clock-ins are merged into one
            // at-work row.
            if (IsHourlyEmployee && _dailyActivities.Count(x => x.DayStatus == DayStatus.ClockedIn || x.DayStatus == DayStatus.ConfirmedClockIn) > 1)
            {
                CreateReturnFromLunchStatus();
            }
            else if (_dailyActivities.Count(x => x.DayStatus == DayStatus.UnidentifiedClockIn) > 1)
            {
                GroupByAtWorkStatus();
            }
        }

        private void CreateReturnFromLunchStatus()
        {
            if (_dailyActivities.Count(x => x.DayStatus == DayStatus.ClockedIn || x.DayStatus == DayStatus.ConfirmedClockIn) > 1)
            {
                var clockInActivities = _dailyActivities.Where(x => x.DayStatus == DayStatus.ClockedIn || x.DayStatus == DayStatus.ConfirmedClockIn).ToList();
                // The first clock-in stays as the start of the day. Clock-ins at 08:00, 12:30 and
                // 15:00 leave 08:00 in place and merge 12:30 and 15:00 into one ReturnFromLunch
                // row holding both times.
                clockInActivities.RemoveAt(0);
                var returnFromLunch = GroupByReturnFromLunchStatus(clockInActivities);
                foreach (var activity in clockInActivities)
                {
                    _dailyActivities.Remove(activity);
                }

                _dailyActivities.Add(returnFromLunch);
                _dailyActivities = _dailyActivities.OrderBy(x => x.Position).ToList();
            }
        }

        private List<DailyAcitivityGroup> InitializeActivitiesForAllDays(List<DailyAcitivityGroup> activities, DateTime startDate, DateTime endDate)
        {
            // Every date from start to end inclusive.
            var days = Enumerable.Range(0, 1 + endDate.Subtract(startDate).Days).Select(d => startDate.AddDays(d));
            var avlActivities = new List<DailyAcitivityGroup>(activities);
            // Only working days without entries get an empty group. Days with entries are kept
            // even if the center is closed then.
            var addedDays = days.Where(x => !activities.Any(y => y.Date.Date == x.Date) && centerWorkingDays.Contains(x.DayOfWeek)).ToList();
            foreach (var notAddedDays in addedDays)
            {
                avlActivities.Add(new DailyAcitivityGroup
                {
                    Date = notAddedDays.Date,
                    DailyActivities = new List<Activity>()
                });
            }

            List<DailyAcitivityGroup> combinedResult;
            // Ranges longer than a week, as from Last14Days, are built from two parts. Start
            // Monday the 1st and end Saturday the 13th give a first part from the 1st to the 7th
            // and a second from the 8th (13 - 5) to the 13th.
            if ((endDate - startDate).TotalDays > 7)
            {
                var primaryActivities = avlActivities.Where(x => x.Date >= endDate.AddDays(-5) && x.Date <= endDate).OrderBy(x => x.Date).ToList();
                var secondaryActivities = avlActivities.Where(x => x.Date >= startDate && x.Date <= startDate.AddDays(6))
                                                       .OrderBy(x => x.Date).ToList();
                combinedResult = secondaryActivities.Concat(primaryActivities).ToList();
            }
            else
            {
                combinedResult = avlActivities.OrderBy(x => x.Date).ToList();
            }

            return combinedResult;
        }

        private Activity GroupByReturnFromLunchStatus(List<Activity> clockInActivities)
        {
            var returnFromLunch = new Activity
            {
                Times = new List<TimeSpan?>(),
                IsOutOfOffice = false,
                Position = 3,
            };

            // Each pass writes the same fields, so Id and Date end up taken from the last entry in
            // the list.
            foreach (var activity in clockInActivities)
            {
                returnFromLunch.Id = activity.Id;
                returnFromLunch.Date = activity.Date;
                returnFromLunch.DayStatus = DayStatus.ReturnFromLunch;
                returnFromLunch.IsOutOfOffice = false;
                // Times collects the times of every merged entry as a lazy sequence over the
                // passed list.
                returnFromLunch.Times = clockInActivities.SelectMany(c => c.Times.Select(time => time));
            }

            return returnFromLunch;
        }

        private void GroupByAtWorkStatus()
        {
            var hourlyAtWorkActivities = _dailyActivities.Where(x => x.DayStatus == DayStatus.UnidentifiedClockIn).ToList();
            // The merged row takes id, status and date from the first unidentified clock-in and
            // the times of all of them.
            var atWork = new Activity
            {
                Id = hourlyAtWorkActivities?.FirstOrDefault()?.Id,
                DayStatus = hourlyAtWorkActivities?.FirstOrDefault()?.DayStatus ?? default(DayStatus),
                Date = hourlyAtWorkActivities?.FirstOrDefault()?.Date ?? default(DateTime),
                IsOutOfOffice = false,
                Position = 1,
                Times = new List<TimeSpan?>()
            };

            atWork.Times = hourlyAtWorkActivities.SelectMany(c => c.Times.Select(time => time));
            _dailyActivities.RemoveAll(x => x.DayStatus == DayStatus.UnidentifiedClockIn);
            _dailyActivities.Add(atWork);
            _dailyActivities = _dailyActivities.OrderBy(x => x.Position).ToList();
        }

        private void GroupByClockOutStatus()
        {
            var clockOutActivities = _dailyActivities.Where(x => x.DayStatus == DayStatus.ClockedOut || x.DayStatus == DayStatus.UnidentifiedClockOut).ToList();
            // With no clock-out entries there is nothing to merge.
            if (clockOutActivities != null && !clockOutActivities.Any())
            {
                return;
            }

            // ClockedOut and UnidentifiedClockOut entries merge into one row at position 4 that
            // keeps the first entry's status.
            var clockOut = new Activity
            {
                Id = clockOutActivities.FirstOrDefault().Id,
                DayStatus = clockOutActivities.FirstOrDefault().DayStatus,
                Date = clockOutActivities.FirstOrDefault().Date,
                IsOutOfOffice = false,
                Position = 4,
                Times = new List<TimeSpan?>()
            };

            clockOut.Times = clockOutActivities.SelectMany(c => c.Times.Select(time => time));
            _dailyActivities.RemoveAll(x => x.DayStatus == DayStatus.ClockedOut || x.DayStatus == DayStatus.UnidentifiedClockOut);
            _dailyActivities.Add(clockOut);
            _dailyActivities = _dailyActivities.OrderBy(x => x.Position).ToList();
        }

        private Activity GroupByLunchStatus(List<Activity> lunchActivities)
        {
            // Lunch start and finish merge into one row at position 2 with the first entry's
            // status. An empty list gives default status and date.
            var activity = new Activity
            {
                Id = lunchActivities?.FirstOrDefault()?.Id,
                DayStatus = lunchActivities?.FirstOrDefault()?.DayStatus ?? default(DayStatus),
                Date = lunchActivities?.FirstOrDefault()?.Date ?? default(DateTime),
                IsOutOfOffice = false,
                Position = 2,
                Times = new List<TimeSpan?>()
            };

            activity.Times = lunchActivities.SelectMany(c => c.Times.Select(time => time));
            return activity;
        }

        private async Task InitializeCenterWorkingDays()
        {
            try
            {
                // The opening hours of the user's home center decide the working days.
                var openingHours = await ManagerService.GetCentreLocationOpeningHours(ManagerService?.User?.HomeCenterId).ConfigureAwait(false);
                if (openingHours == null)
                {
                    // Without data, the working days fall back to Monday through Friday.
                    centerWorkingDays = new List<DayOfWeek>
                    {
                        DayOfWeek.Monday,
                        DayOfWeek.Tuesday,
                        DayOfWeek.Wednesday,
                        DayOfWeek.Thursday,
                        DayOfWeek.Friday,
                    };
                    return;
                }

                centerWorkingDays = new List<DayOfWeek>();
                // Enum order runs Sunday to Saturday. A day is added when some opening-hours
                // entry's Name equals the day's enum name, so a non-null list with no matches
                // gives no working days.
                foreach (var day in Enum.GetValues(typeof(DayOfWeek)))
                {
                    if (openingHours.Any(item => item.Name == day.ToString()))
                    {
                        centerWorkingDays.Add((DayOfWeek)day);
                    }
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                // On failure the error is tracked and the same Monday-to-Friday default is used,
                // so loading can go on.
                centerWorkingDays = new List<DayOfWeek>
                {
                    DayOfWeek.Monday,
                    DayOfWeek.Tuesday,
                    DayOfWeek.Wednesday,
                    DayOfWeek.Thursday,
                    DayOfWeek.Friday,
                };
            }
        }
    }
}
