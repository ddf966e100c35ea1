/*
 * Runs the first page of the time-off booking flow: the user picks a year, a reason and a date
 * range on a calendar, and the code builds the request's days, checks them and either moves on to
 * the partial-days page or submits the request. OnNavigatedToAsync must run first, since it loads
 * the user calendar, holidays, reasons and entitlements that the other members read. StartDate,
 * EndDate and LastSelectedDate setters rebuild AbsenceRequest.Days and the calendar highlighting.
 * Year and reason changes pass through ErrorCheck and roll back when no matching entitlement
 * exists. AbsenceRequest is shared with the base class, and entitlements are handed to
 * TimeOffService so later pages can see them.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using Autofac;
    using Fenmetor.BribeTec.Client.Core.Navigation;
    using Fenmetor.BribeTec.Client.Core.Utils;
    using Fenmetor.BribeTec.Client.Core.Utils.Commands;
    using Fenmetor.BribeTec.Client.Core.Extensions;
    using Fenmetor.BribeTec.Client.Services;
    using Fenmetor.BribeTec.Common;
    using Fenmetor.BribeTec.Common.Data;
    using Fenmetor.BribeTec.Common.Helpers;
    using Fenmetor.BribeTec.Common.Navigation;
    using Fenmetor.BribeTec.Common.Services;
    using Fenmetor.BribeTec.Common.Util.FormatSource;
    using Fenmetor.BribeTec.Diagnostics.Events;
    using Xamarin.Forms;
    using XamForms.Controls;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using Fenmetor.BribeTec.Common.Telemetry;

    /// <summary>
    /// Keeps the selected year, reason and date range on AbsenceRequest and in local fields, and
    /// derives the calendar's marked dates, the per-day request entries and the entitlement figures
    /// from them.
    /// </summary>
    public class BookTimeOffViewModel : BaseBookTimeOffViewModel
    {
        private readonly IAppResourcesService _appResourcesService;
        private readonly ICultureInfo _cultureInfo;
        private readonly IFormatSource _dateTimeFormatSource;

        /// <summary>
        /// The three year choices are built once from Today in the constructor, so a view model
        /// that lives across a year boundary keeps the years it started with.
        /// </summary>
        private readonly NamedYear _previousYear;
        private readonly NamedYear _currentYear;
        private readonly NamedYear _nextYear;
        private NamedYear _selectedYear;
        /// <summary>
        /// Order matters: UpdateEntitlementsAndSelectedReason tries each type in turn and stops at
        /// the first one the employee has.
        /// </summary>
        private readonly List<string> _entitlementsSelectedByDefault = new List<string> { "VAC", "PTO" };
        private List<DayOfWeek> _weekendDays = new List<DayOfWeek>();
        private IEnumerable<DateTime> _holidays = Enumerable.Empty<DateTime>();
        private IEnumerable<EmployeeTimeOffSummary> _absenceEntitlements = new List<EmployeeTimeOffSummary>();
        private ObservableCollection<SpecialDate> _specialDates = new ObservableCollection<SpecialDate>();
        private ObservableCollection<NamedYear> _years = new ObservableCollection<NamedYear>();
        private ObservableCollection<AbsenceReason> _timeOffReasons = new ObservableCollection<AbsenceReason>();
        private DateTime? _lastSelectedDate;
        private ICalendar _userCalendar;
        private bool _isAllDay;
        /// <summary>
        /// Null until IsHourlyDisplay is first read; that first read returns true no matter what
        /// UnitType is.
        /// </summary>
        private bool? _isHourlyDisplay;
        private bool _shouldDisplayMissingEntitlement;
        /// <summary>
        /// Set by CheckIfRequestExists when the existing-request lookup throws, so Validate fails
        /// even though ValidationMessage stays empty.
        /// </summary>
        private bool _requestCheckFailed;

        /// <summary>
        /// Settable reference date used for the year choices, the entitlement query and the
        /// same-day status check; DateOpenedInCalendarSelection reads DateTime.Today directly
        /// instead.
        /// </summary>
        internal static DateTime Today { get; set; } = DateTime.Today;

        public BookTimeOffViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            ITimeOffService timeOffService,
            IDialogService dialogService,
            IToastMessageHelper toastMessageHelper,
            ICultureInfo cultureInfo,
            IAppResourcesService appResourcesService,
            IFormatSourceFactory formatSourceFactory,
            ITranslator translatorService,
            ITelemetryService telemetryService)
            : base(
                  navigationService,
                  navigationStore,
                  managerService,
                  toastMessageHelper,
                  timeOffService,
                  dialogService,
                  timeOffService.CreateNewAbsenceRequest(),
                  translatorService,
                  telemetryService)
        {
            _appResourcesService = appResourcesService;
            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();
            _cultureInfo = cultureInfo;
            // Both commands are disabled while busy; SetIsBusy calls ChangeCanExecute so the
            // buttons re-check this condition.
            ContinueCommand = new AsyncCommand(async () =>  await ExecuteContinueCommand(), () => !IsBusy);
            BookTimeOffCommand = new AsyncCommand(async () => await ExecuteBookTimeOff(), () => !IsBusy);
            _previousYear = new NamedYear(Translator.Translate("BookTimeOffPreviousYear"), Today.AddYears(-1).Year);
            _currentYear = new NamedYear(Translator.Translate("BookTimeOffCurrentYear"), Today.Year);
            _nextYear = new NamedYear(Translator.Translate("BookTimeOffNextYear"), Today.AddYears(1).Year);
            // The list order is current, next, then previous, so the picker shows the current year
            // first.
            Years = new ObservableCollection<NamedYear>
            {
                _currentYear,
                _nextYear,
                _previousYear,
            };

            _selectedYear = _currentYear;
        }

        public AsyncCommand ContinueCommand { get; private set; }

        /// <inheritdoc />
        public IEnumerable<EmployeeTimeOffSummary> AbsenceEntitlements
        {
            get
            {
                // The previous year shows the current year's entitlements; for example with
                // SelectedYear at Y-1 the filter keeps entries whose StartDate year is Y. Each
                // call returns a new filtered list.
                var entitlementsYear = SelectedYear;
                if (SelectedYear?.Value == _previousYear.Value)
                {
                    entitlementsYear = _currentYear;
                }

                return _absenceEntitlements?.Where(x => x.StartDate.Value.Year == entitlementsYear?.Value).ToList();
            }

            set
            {
                SetProperty(ref _absenceEntitlements, value);
                // Total, Booked, Remaining and the related labels depend on the filtered
                // entitlements, so they are refreshed with the list.
                RaisePropertyChanged();
                OnPropertyChanged(nameof(Requested));
            }
        }

        public DayOfWeek CalendarStartDay { get; set; }

        public List<DayOfWeek> WeekendDays
        {
            get => _weekendDays;
            set => SetProperty(ref _weekendDays, value);
        }

        public IEnumerable<DateTime> Holidays
        {
            get => _holidays;
            set
            {
                SetProperty(ref _holidays, value);
                // The holidays are drawn as special dates, so the highlighting is rebuilt; this
                // needs _userCalendar to be set, which OnNavigatedToAsync does before it assigns
                // Holidays.
                MarkRange(AbsenceRequest);
            }
        }

        public ObservableCollection<SpecialDate> SpecialDates
        {
            get => _specialDates;
            set => SetProperty(ref _specialDates, value);
        }

        public ObservableCollection<NamedYear> Years
        {
            get => _years;
            set => SetProperty(ref _years, value);
        }

        public NamedYear SelectedYear
        {
            get => _selectedYear;

            set
            {
                // The new year is stored first because ErrorCheck reads it through
                // AbsenceEntitlements and AssociatedAbsenceEntitlement; on failure the old year is
                // put back.
                var oldValue = _selectedYear;
                _selectedYear = value;

                if (ErrorCheck())
                {
                    // A range picked in one year can fall outside the new year's MinDate and
                    // MaxDate, so the dates are dropped.
                    ClearDates();
                    RaisePropertyChanged();
                    OnPropertyChanged(nameof(Requested));
                }
                else
                {
                    _selectedYear = oldValue;
                }

                // Raised in both branches so a bound picker shows the restored year after a
                // rejected change.
                OnPropertyChanged(nameof(SelectedYear));
            }
        }

        public ObservableCollection<AbsenceReason> TimeOffReasons
        {
            get => _timeOffReasons;
            set
            {
                if (SetProperty(ref _timeOffReasons, value))
                {
                    OnPropertyChanged(nameof(IsTimeOffReasonsEmpty));
                }
            }
        }

        public bool IsTimeOffReasonsEmpty => TimeOffReasons == null || !TimeOffReasons.Any();

        public override AbsenceReason SelectedTimeOffReason
        {
            get => AbsenceRequest.Reason;
            set
            {
                // Same try-then-roll-back pattern as SelectedYear: the reason is applied to the
                // model, checked with ErrorCheck and restored when no entitlement of its type
                // exists for the chosen year.
                var oldValue = AbsenceRequest.Reason;
                AbsenceRequest.Reason = value;
                if (ErrorCheck())
                {
                    RaisePropertyChanged();
                    OnPropertyChanged(nameof(Requested));
                    ContinueCommand.ChangeCanExecute();
                    BookTimeOffCommand.ChangeCanExecute();
                    ClearDates();
                }
                else
                {
                    AbsenceRequest.Reason = oldValue;
                }

                // Worked out after the accept or revert, so it reflects whichever reason is now in
                // place.
                ShouldDisplayMissingEntitlement = Total == 0;

                OnPropertyChanged(nameof(ShowEntitlement));
                OnPropertyChanged(nameof(SelectedTimeOffReason)); // ensure label is updated
            }
        }

        public bool ShouldDisplayMissingEntitlement
        {
            get => _shouldDisplayMissingEntitlement;
            set => SetProperty(ref _shouldDisplayMissingEntitlement, value);
        }

        /// <summary>
        /// True when a reason is chosen and it either names an entitlement type or an entitlement
        /// of its type is found.
        /// </summary>
        public bool ShowEntitlement => SelectedTimeOffReason != null && (IsReasonAssociatedWithAnEntitlement() || AssociatedAbsenceEntitlement != null);

        /// <summary>
        /// MinDate and MaxDate limit the calendar to 1 January through 31 December of the selected
        /// year, and are null when no year is selected.
        /// </summary>
        public DateTime? MinDate => SelectedYear == null ? (DateTime?)null : new DateTime(SelectedYear.Value, 1, 1);

        public DateTime DateOpenedInCalendarSelection
        {
            get
            {
                // Years are matched by reference to the three instances built in the constructor;
                // the previous year opens on 1 December so the calendar starts near that year's
                // end, and the next year opens on 1 January.
                if (_selectedYear == _currentYear)
                {
                    return DateTime.Today;
                }
                else if (_selectedYear == _previousYear)
                {
                    return new DateTime(_previousYear.Value, 12, 1);
                }
                else if (_selectedYear == _nextYear)
                {
                    return new DateTime(_nextYear.Value, 1, 1);
                }

                return DateTime.Today;
            }
        }

        public DateTime? MaxDate => SelectedYear == null ? (DateTime?)null : new DateTime(SelectedYear.Value, 12, 31);

        public DateTime? LastSelectedDate
        {
            get => _lastSelectedDate;
            set
            {
                // Each date change rebuilds the highlighted range and the day list, then refreshes
                // Requested and the commands' enabled state; StartDate, EndDate and ClearDates all
                // go through here.
                SetProperty(ref _lastSelectedDate, value);
                OnPropertyChanged(nameof(LastSelectedDate));
                MarkRange(AbsenceRequest);
                GenerateAbsenceRequestDays(AbsenceRequest);
                OnPropertyChanged(nameof(Requested));
                ContinueCommand.ChangeCanExecute();
                BookTimeOffCommand.ChangeCanExecute();
            }
        }

        /*
         * When setting the start or end date, persist it to the Model (AbsenceRequest) which is loaded from the service
         * Make no guarantee that that object shares the same reference as the one in the Service, so copies to
         * the service are still a must.
         */
        public DateTime? StartDate
        {
            get => AbsenceRequest.StartDate;
            set
            {
                AbsenceRequest.StartDate = value;
                OnPropertyChanged(nameof(StartDate));
                LastSelectedDate = value;
                // Keeps the range ordered: with the end on the 10th, choosing the 12th as start
                // moves the end to the 13th. A null start or end skips this comparison.
                if (value?.Date > EndDate?.Date)
                {
                    EndDate = value.Value.AddDays(1);
                }
            }
        }

        public DateTime? EndDate
        {
            get => AbsenceRequest.EndDate;
            set
            {
                AbsenceRequest.EndDate = value;
                OnPropertyChanged(nameof(EndDate));
                LastSelectedDate = value;
            }
        }

        /// <summary>
        /// Sets and gets if the entity is an all day entity
        /// </summary>
        public bool IsAllDay
        {
            get
            {
                return _isAllDay;
            }

            set
            {
                // Regenerates the days because IsEnabled on each daily entry is the inverse of
                // IsAllDay.
                SetProperty(ref _isAllDay, value);
                GenerateAbsenceRequestDays(AbsenceRequest);
                OnPropertyChanged(nameof(Requested));
            }
        }

        /// <summary>
        /// The three validity properties set ValidationMessage as a side effect when they fail, so
        /// reading them is not free of effects.
        /// </summary>
        public bool IsStartDateValid
        {
            get
            {
                if (StartDate == null)
                {
                    ValidationMessage = Translator.Translate("SelectStartDateMessage");
                    return false;
                }

                return true;
            }
        }

        public bool IsEndDateValid
        {
            get
            {
                if (EndDate == null)
                {
                    ValidationMessage = Translator.Translate("SelectEndDateMessage");
                    return false;
                }

                return true;
            }
        }

        public bool IsTimeOffReasonSelected
        {
            get
            {
                if (SelectedTimeOffReason == null)
                {
                    ValidationMessage = Translator.Translate("SelectReasonMessage");
                    return false;
                }

                return true;
            }
        }

        /*
        * This property determines to the ViewModel whether or not to
        * build hourly views or full day views
        * "H" = Hourly, everything else defaults to full day.
        */
        public bool IsHourlyDisplay
        {
            get
            {
                // The first read reports hourly and marks the field; later reads compare UnitType
                // with "H", case-sensitively.
                if (!_isHourlyDisplay.HasValue)
                {
                    _isHourlyDisplay = true;
                    return true;
                }

                return UnitType == "H";
            }
        }

        /// <summary>
        /// Returns a formatted start date.
        /// </summary>
        public string FormattedStartDate => AbsenceRequest.StartDate?.ToString(_dateTimeFormatSource.GetFormat(DateTimeFormats.DateWithDayName), CultureInfo.InvariantCulture);

        /// <inheritdoc />
        public override EmployeeTimeOffSummary AssociatedAbsenceEntitlement => AbsenceEntitlements == null || SelectedTimeOffReason == null
                ? null
                : AbsenceEntitlements.FirstOrDefault(x => x.Type == SelectedTimeOffReason.EntitlementType);

        /// <inheritdoc />
        public override EmployeeTimeOffSummary DefaultAbsenceEntitlement
        {
            get
            {
                // Prefers the "VAC" entitlement, then falls back to the first one; reading it also
                // sets InitalUnitType as a side effect.
                var defaultAbsenceEntitlement = AbsenceEntitlements?.FirstOrDefault(x => x.Type == "VAC") ?? AbsenceEntitlements?.FirstOrDefault();
                if (defaultAbsenceEntitlement != null)
                {
                    InitalUnitType = defaultAbsenceEntitlement.UnitType;
                }
                return defaultAbsenceEntitlement;
            }
        }

        /// <inheritdoc />
        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Returning from a later page keeps the dates and reason already picked instead of
            // reloading.
            if (navigationParameters.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // The calendar is assigned before Holidays, because the Holidays setter starts
                // GenerateSpecialDays, which queries _userCalendar.
                _userCalendar = await ManagerService.CreateCalendar().ConfigureAwait(false);
                WeekendDays = _userCalendar.WeekendDays.ToList();
                Holidays = _userCalendar.HolidayDates;

                var timeOffReasons = await ManagerService.GetAbsenceReasons().ConfigureAwait(false);
                TimeOffReasons = timeOffReasons?.ToObservableCollection();

                var entitlements = await ManagerService.GetEntitlements(Today, 0, 1).ConfigureAwait(false);

                // Applying entitlements sets bound properties and may show a dialog through
                // ErrorCheck, so it is posted to the UI thread; it runs after this method
                // continues.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateEntitlementsAndSelectedReason(entitlements);
                });

                ResetPartialDays();

                CalendarStartDay = _cultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

                OnPropertyChanged(nameof(IsHourlyDisplay));
            }
            catch (Exception ex)
            {
                // Load failures are only logged; the page stays with whatever was loaded before
                // the exception.
                await TelemetryService.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds one entry per calendar date from start to end inclusive, so a start on Monday and
        /// end on Wednesday gives three entries; the Days collection is replaced rather than
        /// edited. A null start or end leaves it empty.
        /// </summary>
        public void GenerateAbsenceRequestDays(AbsenceRequest absenceRequest)
        {
            // Before OnNavigatedToAsync has loaded the calendar there is nothing to classify days
            // with, so Days is left as it is.
            if (_userCalendar == null)
            {
                return;
            }

            // Without any reasons the user can't book, so a toast is shown and Days is left
            // unchanged.
            if (IsTimeOffReasonsEmpty)
            {
                ToastService.Toast(Translator.Translate("ErrorLabel"), Translator.Translate("NoEntitlementsError"));
                return;
            }

            var absenceRequestDays = new ObservableCollection<AbsenceRequestDay>();

            var currentRangeDate = absenceRequest.StartDate;

            while (currentRangeDate != null && EndDate != null && currentRangeDate <= absenceRequest.EndDate)
            {
                var dayIsNonWorking = _userCalendar.IsNonWorkingDate(currentRangeDate.Value);

                AbsenceRequestDay absenceRequestDay;
                // Any unit other than "D" (compared ignoring case) produces hourly entries without
                // AM/PM flags; daily entries get AM and PM only on working days.
                if (!UnitType.Equals("D", StringComparison.CurrentCultureIgnoreCase))
                {
                    absenceRequestDay = new HourlyAbsenceRequestDay
                    {
                        Date = currentRangeDate.Value,
                        IsWorkingDay = !dayIsNonWorking,
                    };
                }
                else
                {
                    absenceRequestDay = new AbsenceRequestDay
                    {
                        Date = currentRangeDate.Value,
                        IsWorkingDay = !dayIsNonWorking,
                        AM = !dayIsNonWorking,
                        PM = !dayIsNonWorking,
                        IsEnabled = !IsAllDay
                    };
                }

                absenceRequestDays.Add(absenceRequestDay);

                currentRangeDate = currentRangeDate.Value.AddDays(1);
            }

            absenceRequest.Days = absenceRequestDays;
        }

        /// <summary>
        /// The highlighting is built on a background task and not awaited, so callers continue
        /// before SpecialDates changes.
        /// </summary>
        public void MarkRange(AbsenceRequest absenceRequest)
        {
            Task.Run(() => GenerateSpecialDays(absenceRequest)).ConfigureAwait(false);
        }

        /// <summary>
        /// Colours the range on the calendar: the start and end dates use the primary colour, the
        /// dates between them use the highlight colour, and holidays come last in white. A
        /// non-working date gets the disabled text colour and can't be selected.
        /// </summary>
        public void GenerateSpecialDays(AbsenceRequest absenceRequest)
        {
            var specialDays = new ObservableCollection<SpecialDate>();

            var appTextColor = _appResourcesService.GetResource<Color>("CalendarDisabledDaysTextColor");
            var highlightColor = _appResourcesService.GetResource<Color>("CalendarSelectedRangeBackgroundColor");
            var defaultTextColor = _appResourcesService.GetResource<Color>("CalendarMainTextColor");
            var primaryColor = _appResourcesService.GetResource<Color>("PersonalCategoryColor");

            if (absenceRequest.StartDate != null)
            {
                specialDays.Add(new SpecialDate(absenceRequest.StartDate.Value)
                {
                    BackgroundColor = primaryColor,
                    BorderColor = Color.White,
                    TextColor = !_userCalendar.IsNonWorkingDate(absenceRequest.StartDate.Value) ? Color.White : appTextColor,
                    Selectable = !_userCalendar.IsNonWorkingDate(absenceRequest.StartDate.Value)
                });
            }

            if (absenceRequest.StartDate != null && absenceRequest.EndDate != null)
            {
                // Covers only the inner dates; when start and end are the same date the loop body
                // doesn't run and that date gets both a start and an end entry.
                for (var dateRangeEntry = absenceRequest.StartDate.Value.AddDays(1);
                 dateRangeEntry <= absenceRequest.EndDate.Value.AddDays(-1);
                 dateRangeEntry = dateRangeEntry.AddDays(1))
                {
                    var isWorkingDay = !_userCalendar.IsNonWorkingDate(dateRangeEntry);

                    specialDays.Add(new SpecialDate(dateRangeEntry)
                    {
                        BackgroundColor = highlightColor,
                        BorderColor = Color.White,
                        TextColor = isWorkingDay ? defaultTextColor : appTextColor,
                        Selectable = isWorkingDay
                    });
                }
            }

            if (absenceRequest.EndDate != null)
            {
                specialDays.Add(new SpecialDate(absenceRequest.EndDate.Value)
                {
                    BackgroundColor = primaryColor,
                    BorderColor = Color.White,
                    TextColor = !_userCalendar.IsNonWorkingDate(absenceRequest.EndDate.Value) ? Color.White : appTextColor,
                    Selectable = !_userCalendar.IsNonWorkingDate(absenceRequest.EndDate.Value)
                });
            }

            foreach (var date in Holidays)
            {
                specialDays.Add(new SpecialDate(date.Date)
                {
                    BackgroundColor = Color.White,
                    TextColor = appTextColor,
                    Selectable = false
                });
            }

            // Built in a new collection and assigned once, so the bound calendar gets a single
            // replacement.
            SpecialDates = specialDays;
        }

        public bool IsReasonAssociatedWithAnEntitlement()
        {
            return SelectedTimeOffReason != null && !string.IsNullOrWhiteSpace(SelectedTimeOffReason.EntitlementType);
        }

        /// <summary>
        /// Reason, start and end are checked in that order with short-circuit &amp;&amp;, so
        /// ValidationMessage holds the first failure only.
        /// </summary>
        public async Task<bool> Validate()
        {
            var validated = IsTimeOffReasonSelected && IsStartDateValid && IsEndDateValid;

            // Hourly requests pass once the three basic checks succeed, without the Requested,
            // entitlement or overlap checks.
            if (UnitType.Equals("H", StringComparison.CurrentCultureIgnoreCase))
            {
                return validated;
            }

            validated = validated && ValidateRequested();
            if (validated)
            {
                // Runs only after the start date is known to be set, which the lookup needs; it
                // clears ValidationMessage and sets it again for a date that overlaps an existing
                // request.
                await CheckIfRequestExists().ConfigureAwait(false);
                return !_requestCheckFailed && string.IsNullOrEmpty(ValidationMessage);
            }

            return false;
        }

        public bool ValidateRequested()
        {
            // Zero or negative Requested, for example when every chosen date is non-working, can't
            // be booked.
            if (Requested <= 0)
            {
                ValidationMessage = Translator.Translate("YouCannotBook0DaysHoursMessage");
                return false;
            }

            if (!string.IsNullOrEmpty(SelectedTimeOffReason.EntitlementType))
            {
                if (AssociatedAbsenceEntitlement == null)
                {
                    ValidationMessage = Translator.Translate("YouCannotBookTimeOffForSelectedReason");
                    return false;
                }

                // The balance is enforced only for all-day requests: with 3 remaining and 4
                // requested this fails; partial days are left to later pages.
                if (IsAllDay && Requested > Remaining)
                {
                    ValidationMessage = Translator.Translate("NotEnoughAvailableDaysHoursMessage");
                    return false;
                }
            }

            return true;
        }

        protected async Task ExecuteContinueCommand()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // Validation includes the server overlap check, so the busy state covers that call
                // as well.
                var validRequest = await Validate().ConfigureAwait(false);
                if (validRequest)
                {
                    /*
                     * Sync Day Off Entitlement Requests among Models used by different pages in the flow
                     *
                     * Each page in the Book Time Off flow uses its own instance of the BaseBookTimeOffViewModel as a ViewModel:
                     *     - BookTimeOffViewModel
                     *     - BookTimeOffPartialDays
                     *     - TimeOffConfirmationViewModel
                     *
                     * Although they are all instances of BaseBookTimeOffViewModel, the reference between them is lost,
                     * because when Page A navigates to Page B, the new instance of the ViewModel Model used is loaded from the
                     * underlying Service.
                     */
                    TimeOffService.SelectedAbsenceEntitlement = AssociatedAbsenceEntitlement;
                    // Reading DefaultAbsenceEntitlement also sets InitalUnitType before the next
                    // page is created.
                    TimeOffService.DefaultAbsenceEntitlement = DefaultAbsenceEntitlement;

                    await NavigationService.NavigateAsync<BookTimeOffPartialDaysViewModel>().ConfigureAwait(false);
                }
                else
                {
                    await HandleValidationMessage().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Handles the booking command in the BookTimeOff page and takes it to the next page when booking is successful
        /// </summary>
        protected override async Task ExecuteBookTimeOff()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // delete any days in the collection which are not working days (we want to delete them in here so they don't show up in the next screen);
                List<AbsenceRequestDay> nonWorkingDays = AbsenceRequest?.Days?.Where(x => !x.IsWorkingDay).ToList() ?? new List<AbsenceRequestDay>();
                // Works on a ToList snapshot, because removing items from Days while enumerating
                // the Where query over it would throw.
                foreach (AbsenceRequestDay day in nonWorkingDays)
                {
                    AbsenceRequest.Days.Remove(day);
                }

                // Validation runs after the removal, so Requested and the overlap check see only
                // working days.
                var validRequest = await Validate().ConfigureAwait(false);

                if (validRequest)
                {
                    await BookTimeOff().ConfigureAwait(false);
                }
                else
                {
                    await HandleValidationMessage().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        protected override async Task SetIsBusy(bool busy)
        {
            await base.SetIsBusy(busy).ConfigureAwait(false);
            // The commands' CanExecute reads IsBusy, so they are re-checked on the UI thread after
            // each busy change.
            Device.BeginInvokeOnMainThread(() =>
            {
                OnPropertyChanged(nameof(ShowEntitlement));
                BookTimeOffCommand?.ChangeCanExecute();
                ContinueCommand?.ChangeCanExecute();
            });
        }

        /// <summary>
        /// Marks every working day as booked for both halves and every non-working day as neither,
        /// undoing earlier partial-day choices.
        /// </summary>
        private void ResetPartialDays()
        {
            if (AbsenceRequest != null && AbsenceRequest.Days != null)
            {
                foreach (var item in AbsenceRequest.Days)
                {
                    item.AM = item.IsWorkingDay;
                    item.PM = item.IsWorkingDay;
                }
            }
        }

        /// <summary>
        /// Here is where we auto-select our option based on a predefined logic.
        /// We set first the possible default option and then a couple of checks under it.
        /// </summary>
        /// <param name="entitlements">The entitlements to use for loading.</param>
        private void UpdateEntitlementsAndSelectedReason(IEnumerable<EmployeeTimeOffSummary> entitlements)
        {
            // A null result keeps the previously loaded entitlements.
            if (entitlements != null)
            {
                AbsenceEntitlements = entitlements;
            }

            EmployeeTimeOffSummary defaultEntitlement = null;
            foreach (var defaultEntitlementOption in _entitlementsSelectedByDefault)
            {
                defaultEntitlement = AbsenceEntitlements?.FirstOrDefault(e => e.Type == defaultEntitlementOption);
                if (defaultEntitlement != null)
                {
                    break;
                }
            }

            // Without a preferred type, takes the entitlement with the smallest positive balance:
            // balances 0, 2 and 5 pick the one with 2.
            defaultEntitlement = defaultEntitlement ?? AbsenceEntitlements?.OrderBy(k => k.RemainingDays).FirstOrDefault(e => e.RemainingDays > 0);

            // Goes through the SelectedTimeOffReason setter, so ErrorCheck runs and the dates are
            // cleared; when no default entitlement exists, the reason chosen is the first whose
            // EntitlementType is null, if any.
            SelectedTimeOffReason = TimeOffReasons?.FirstOrDefault(k => k.EntitlementType == defaultEntitlement?.Type);
            IsAllDay = UnitType != "H";
            OnPropertyChanged(nameof(IsHourlyDisplay));
        }

        /*
         * CheckIfRequestExists() - called within the
         * Validate();
         */
        private async Task CheckIfRequestExists()
        {
            _requestCheckFailed = false;
            try
            {
                ValidationMessage = string.Empty;

                // Fetches requests from six months before to six months after the start date, then
                // tests each requested day against them.
                var days = await ManagerService.GetEmployeeAbsenceRequests(AbsenceRequest?.StartDate.Value.AddMonths(-6), AbsenceRequest?.StartDate.Value.AddMonths(6)).ConfigureAwait(false);
                if (AbsenceRequest.Days != null && AbsenceRequest.Days.Any())
                {
                    foreach (var item in AbsenceRequest.Days)
                    {
                        var currentRange = days?.Where(x => x.ContainsDate(item.Date));
                        if (currentRange != null && currentRange.Any())
                        {
                            // Each overlapping day overwrites the message, so only the last clash
                            // found is reported.
                            ValidationMessage = $"{item?.Date.ToString(_dateTimeFormatSource.GetFormat(DateTimeFormats.DateWithDayName), CultureInfo.InvariantCulture)} is already booked! Please select another date and try again.";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message stays empty here, so HandleValidationMessage shows the please-wait
                // toast instead of an error dialog.
                _requestCheckFailed = true;
                await TelemetryService.TrackError(ex);
            }
        }

        private async Task HandleValidationMessage()
        {
            // An empty message after a failed validation arises when the overlap lookup threw; any
            // other failure has set a message.
            if (string.IsNullOrEmpty(ValidationMessage))
            {
                await ToastService.Toast(Translator.Translate("PleaseWaitLabel"), Translator.Translate("Booking_PleaseWaitMessage")).ConfigureAwait(false);
            }
            else
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), ValidationMessage, Translator.Translate("Ok")).ConfigureAwait(false);
            }
        }

        private void ClearDates()
        {
            // Each setter triggers LastSelectedDate, so the day list is regenerated empty and the
            // calendar highlighting is cleared.
            StartDate = null;
            EndDate = null;
            LastSelectedDate = null;
        }

        /// <summary>
        /// Refreshes the values derived from the reason, year and entitlements after either one
        /// changes.
        /// </summary>
        private void RaisePropertyChanged()
        {
            OnPropertyChanged(nameof(UnitType));
            OnPropertyChanged(nameof(IsHourlyDisplay));
            OnPropertyChanged(nameof(Total));
            OnPropertyChanged(nameof(Booked));
            OnPropertyChanged(nameof(Remaining));
            OnPropertyChanged(nameof(MinDate));
            OnPropertyChanged(nameof(MaxDate));
            OnPropertyChanged(nameof(ShowEntitlement));
        }

        private bool ErrorCheck()
        {
            // Fails only when a reason that names an entitlement type has no entitlement of that
            // type in the chosen year; the warning dialog is not awaited, so the caller reverts at
            // once.
            if (SelectedTimeOffReason != null && SelectedYear != null && IsReasonAssociatedWithAnEntitlement() && AssociatedAbsenceEntitlement == null)
            {
                DialogService.DisplayMessage(Translator.Translate("LblWarning"), Translator.Translate("CannotBookTimeOffMessage"), Translator.Translate("Ok"));
                return false;
            }

            return true;
        }

        private async Task BookTimeOff()
        {
            // Totals come from the base class's RequestedDays and RequestedHours and are written
            // to the request before it is sent.
            AbsenceRequest.TotalDays = RequestedDays;
            AbsenceRequest.TotalHours = RequestedHours;
            await ManagerService.RegisterEmployeeTimeOff(AbsenceRequest).ConfigureAwait(false);

            // A request that starts on Today also triggers SubmitDailyStatus.
            if (AbsenceRequest.StartDate.Value.Date.Equals(Today.Date))
            {
                await SubmitDailyStatus().ConfigureAwait(false);
            }

            await DialogService.DisplayMessage(Translator.Translate("RequestSubmittedLabel"), $"A leave request for {AbsenceRequest.TotalDays} day(s) starting {FormattedStartDate} was successfully submitted.", Translator.Translate("Ok")).ConfigureAwait(false);

            TelemetryService.TrackActionEvent(new SubmitBookTimeOffTelemetryAction(AbsenceRequest?.Status, AbsenceRequest?.Reason?.Type, AbsenceRequest?.ReasonId));
            // After a successful booking the flow returns to CategoryViewModel instead of going
            // back one page.
            await NavigationService.NavigateBackToAsync<CategoryViewModel>().ConfigureAwait(false);
        }
    }
}
