/*
 * Drives the view for booking time off over partial days: it keeps the requested total and the
 * book command in step with edits to individual days, then submits. The constructor hooks the day
 * collection of the absence request obtained from the time-off service, and hooks each day already
 * in it. DaysChanged and AbsenceRequestDayPropertyChanged keep those hooks current and raise
 * Requested. Booking validates the total, drops empty days and builds one request per day in hours
 * mode or a single request in days mode. It then registers each request through the manager
 * service, shows an outcome dialog and navigates to the category page.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    using Fenmetor.BribeTec.Common;
    using Fenmetor.BribeTec.Common.Data;
    using Fenmetor.BribeTec.Common.Helpers;
    using Fenmetor.BribeTec.Common.Services;
    using Fenmetor.BribeTec.Common.Telemetry;
    using Fenmetor.BribeTec.Common.Util.FormatSource;
    using Diagnostics.Events;
    using Navigation;
    using Services;
    using Fenmetor.BribeTec.Client.Services;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Utils.Commands;
    using Utils.Navigation;
    using Fenmetor.BribeTec.Client.Core.Navigation;

    /// <summary>
    /// View Model that helps the UI for booking time off over partial days.
    /// </summary>
    public class BookTimeOffPartialDaysViewModel : BaseBookTimeOffViewModel
    {
        private readonly IFormatSource _dateTimeFormatSource;

        public BookTimeOffPartialDaysViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            ITimeOffService timeOffService,
            IApiService managerService,
            IDialogService dialogService,
            IToastMessageHelper toastMessageHelper,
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
                timeOffService.GetAbsenceRequest(),
                translatorService,
                telemetryService)
        {
            // Used only to format the start date in the English success message built after a
            // fully successful submission.
            this._dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();

            // Days present at construction are hooked by the loop below, while days added later
            // are hooked through DaysChanged, so every day's edits reach
            // AbsenceRequestDayPropertyChanged.
            this.AbsenceRequest.Days.CollectionChanged += this.DaysChanged;
            foreach (AbsenceRequestDay day in this.AbsenceRequest.Days)
            {
                day.PropertyChanged += this.AbsenceRequestDayPropertyChanged;
            }

            // The command can run only while not busy; ChangeCanExecute is raised on each day edit
            // so the UI re-reads this condition.
            this.BookTimeOffCommand = new AsyncCommand(this.ExecuteBookTimeOff, () => !this.IsBusy);
        }

        /// <summary>
        /// Comparison is case-insensitive, so a UnitType of "D" or "d" gives true and "H" gives
        /// false.
        /// </summary>
        public bool IsDays => this.UnitType.ToLowerInvariant().Equals("d");

        public override EmployeeTimeOffSummary AssociatedAbsenceEntitlement
        {
            get
            {
                // Yields null unless both a selected entitlement and a reason exist;
                // ValidateRequested skips the remaining-balance check when this is null.
                return
                    this.TimeOffService.SelectedAbsenceEntitlement == null
                    || this.SelectedTimeOffReason == null
                    ? null
                    : this.TimeOffService.SelectedAbsenceEntitlement;
            }
        }

        public override EmployeeTimeOffSummary DefaultAbsenceEntitlement => this.TimeOffService.DefaultAbsenceEntitlement ?? null;

        public override AbsenceReason SelectedTimeOffReason
        {
            get
            {
                return this.AbsenceRequest.Reason;
            }

            set
            {
                // Writes through to the absence request, so the reason set here is the one
                // CreateAbsenceRequestsList copies into every per-day request.
                this.AbsenceRequest.Reason = value;
                this.OnPropertyChanged(nameof(this.SelectedTimeOffReason));
            }
        }

        public ObservableCollection<AbsenceRequestDay> Days
        {
            get
            {
                return this.AbsenceRequest.Days;
            }

            set
            {
                this.AbsenceRequest.Days = value;
                this.OnPropertyChanged(nameof(this.Days));
                // Requested is also raised because it is derived from the day collection that was
                // just replaced.
                this.OnPropertyChanged(nameof(this.Requested));
            }
        }

        public void DaysChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removed days are unhooked so they stop raising Requested; added days are hooked so
            // their edits update the total and the command state.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (AbsenceRequestDay day in e.OldItems)
                {
                    day.PropertyChanged -= this.AbsenceRequestDayPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (AbsenceRequestDay day in e.NewItems)
                {
                    day.PropertyChanged += this.AbsenceRequestDayPropertyChanged;
                }
            }
        }

        public void AbsenceRequestDayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any day, whatever its name, re-raises Requested and
            // re-evaluates whether booking can run.
            this.OnPropertyChanged("Requested");
            this.BookTimeOffCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Sets ValidationMessage for ExecuteBookTimeOff to show on failure. For example, Requested
        /// 3 with Remaining 2 fails only when an entitlement is associated; without one it passes,
        /// and Requested 0 always fails.
        /// </summary>
        public bool ValidateRequested()
        {
            if (this.Requested <= 0)
            {
                this.ValidationMessage = this.Translator.Translate("YouCannotBook0DaysHoursMessage");
                return false;
            }

            if (this.AssociatedAbsenceEntitlement != null && this.Requested > this.Remaining)
            {
                this.ValidationMessage = this.Translator.Translate("NotEnoughAvailableDaysHoursMessage");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Implements the virtual <see cref="BaseBookTimeOffViewModel"/>.<see cref="BaseBookTimeOffViewModel.ExecuteBookTimeOff"/>
        /// </summary>
        /// <remarks>
        /// Checks if any days are empty, if they are it removes them from the days collection and <see cref="IApiService.RegisterEmployeeTimeOff(AbsenceRequest)"/> for each valid day requested.
        /// Then navigates to <see cref="CategoryViewModel"/>
        /// </remarks>
        protected override async Task ExecuteBookTimeOff()
        {
            // Guards against a second run while a submission is still in progress.
            if (this.IsBusy)
            {
                return;
            }

            await this.SetIsBusy(true);
            if (this.ValidateRequested())
            {
                // Materialised with ToList before removing, because removing from the collection
                // while the Where query enumerates it would invalidate the enumeration; each
                // removal also unhooks that day through DaysChanged.
                var itemsToRemove = this.AbsenceRequest.Days.Where(x => x.IsEmpty()).ToList();

                foreach (AbsenceRequestDay item in itemsToRemove)
                {
                    this.AbsenceRequest.Days.Remove(item);
                }

                var absenceRequests = this.CreateAbsenceRequestsList();

                var allRequestsSubmitted = true;
                // Requests are sent one after another; a null result marks the batch as partly
                // failed but the loop continues, so later requests are still sent.
                foreach (var request in absenceRequests)
                {
                    var result = await this.ManagerService.RegisterEmployeeTimeOff(request).ConfigureAwait(false);

                    if (result == null)
                    {
                        allRequestsSubmitted = false;
                    }
                }

                // Telemetry is sent once per submission, not per request, and only when at least
                // one request was built, using the fields of the original absence request.
                if (absenceRequests.Any())
                {
                    this.TelemetryService.TrackActionEvent(
                        new SubmitBookTimeOffTelemetryAction(
                            this.AbsenceRequest?.Status,
                            this.AbsenceRequest?.Reason?.Type,
                            this.AbsenceRequest?.ReasonId));
                }

                if (!allRequestsSubmitted)
                {
                    await this.DialogService.DisplayMessage(
                        this.Translator.Translate("SomeRequestsNotSubmittedLabel"),
                        this.Translator.Translate("AllDaysNotSubmittedMessage"),
                        this.Translator.Translate("Ok")).ConfigureAwait(false);
                }
                else
                {
                    // Built in English rather than through the translator. For example, Requested
                    // 4 with UnitType "h" reads "A leave request for 4 hour(s) starting ...", with
                    // the start date formatted in the invariant culture.
                    var message =
                        $"A leave request for {this.Requested}" +
                        $"{(this.UnitType.Equals("H", StringComparison.OrdinalIgnoreCase) ? " hour(s)" : " day(s)")}" +
                        $" starting {this.AbsenceRequest.StartDate?.ToString(this._dateTimeFormatSource.GetFormat(DateTimeFormats.DateWithDayName), CultureInfo.InvariantCulture)}" +
                        " was successfully submitted.";
                    await this.DialogService.DisplayMessage(
                        this.Translator.Translate("RequestSubmittedLabel"),
                        message,
                        this.Translator.Translate("Ok")).ConfigureAwait(false);
                }

                // The daily status is submitted only when the booked period starts today.
                if (this.AbsenceRequest.StartDate.Value.Date.Equals(DateTime.Today.Date))
                {
                    await this.SubmitDailyStatus().ConfigureAwait(false);
                }

                var navParams = new NavigationParameters()
                {
                    { "Category", CategoryType.LeaveDescription }
                };
                // Replaces the detail page with the category view opened on the leave description
                // category.
                await this.NavigationService.ReplaceDetailPageAsync<CategoryViewModel>(navParams, true).ConfigureAwait(false);

                // Busy is cleared only after navigation has completed; the failure branch below
                // clears it as well, so the command becomes available again either way.
                await SetIsBusy(false).ConfigureAwait(false);
            }
            else
            {
                await this.DialogService.DisplayMessage(
                    this.Translator.Translate("ErrorLabel"),
                    this.ValidationMessage,
                    this.Translator.Translate("Ok")).ConfigureAwait(false);
                await SetIsBusy(false);
            }
        }

        /// <summary>
        /// In hours mode each remaining day becomes its own request with equal start and end dates;
        /// days of 2, 3 and 4 hours give three requests with TotalHours 2, 3 and 4. Otherwise the
        /// original request is updated in place and returned as the only entry.
        /// </summary>
        private List<AbsenceRequest> CreateAbsenceRequestsList()
        {
            var requestsList = new List<AbsenceRequest>();

            if (this.UnitType.Equals("H", StringComparison.OrdinalIgnoreCase))
            {
                foreach (AbsenceRequestDay day in this.AbsenceRequest.Days)
                {
                    requestsList.Add(
                        new AbsenceRequest
                        {
                            Reason = this.AbsenceRequest.Reason,
                            Days = new ObservableCollection<AbsenceRequestDay> { day },
                            StartDate = day.Date,
                            EndDate = day.Date,
                            TotalHours = (float)day.TotalHours
                        });
                }
            }
            else
            {
                // The range comes from the first and last entries in collection order, not from
                // the earliest and latest dates, so the Days order defines the booked period.
                this.AbsenceRequest.StartDate = this.AbsenceRequest.Days[0].Date;
                this.AbsenceRequest.EndDate = this.AbsenceRequest.Days[this.AbsenceRequest.Days.Count - 1].Date;
                this.AbsenceRequest.TotalDays = this.RequestedDays;
                this.AbsenceRequest.TotalHours = this.RequestedHours;
                requestsList.Add(this.AbsenceRequest);
            }

            return requestsList;
        }
    }
}
