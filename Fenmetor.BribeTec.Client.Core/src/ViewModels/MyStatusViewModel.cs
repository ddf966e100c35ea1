/*
 * Shows and changes an employee's day status for today, chosen from three fixed options with the
 * values WORK, SICK and LEAVE. Construction starts ResolveCurrentStatus, which reads the status
 * from the local API service and then from the manager service. When neither has one, it derives a
 * status from today's absence requests and registers it. ChangeDailyStatusCommand maps the tapped
 * status name to its value, updates or registers it, and for sick or vacation may open
 * BookTimeOffViewModel. Both paths share _employeeStatus and show results through LoadStatusValue,
 * which marks the matching option as selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;
using IToastMessageHelper = Fenmetor.BribeTec.Common.Helpers.IToastMessageHelper;
using Status = Fenmetor.BribeTec.Client.Core.Data.Status;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class MyStatusViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept separate from ManagerService because ResolveCurrentStatus reads from it first, so
        /// its status can be shown before the manager service answers.
        /// </summary>
        private readonly IApiService _localApiService;

        private List<Status> _statusList;
        /// <summary>
        /// Today's status record, shared by loading and changing. It stays null until a service
        /// returns one or ChangeEmployeeStatus creates one.
        /// </summary>
        private EmployeeDayStatus _employeeStatus;
        private Status _atWork;
        private Status _sick;
        private Status _onVacation;

        public MyStatusViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService localApiService,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator: null, telemetryService: telemetryService, dialogService: dialogService)
        {
            Category = CategoryType.Standard;
            _localApiService = localApiService;
            ChangeDailyStatusCommand = new AsyncCommand<string>(ChangeEmployeeStatus, _ => !IsBusy);
            InitializeStatuses();
            // The load is started but not awaited here; the task is kept in
            // InitializeCurrentStatus so callers can await its completion.
            InitializeCurrentStatus = ResolveCurrentStatus();
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.MyStatus;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.StatusNavigation;

        #region Properties
        public List<Status> StatusList
        {
            get => _statusList;
            set => SetProperty(ref _statusList, value);
        }

        public Status AtWork
        {
            get => _atWork;
            set => SetProperty(ref _atWork, value);
        }

        public Status Sick
        {
            get => _sick;
            set => SetProperty(ref _sick, value);
        }

        public Status OnVacation
        {
            get => _onVacation;
            set => SetProperty(ref _onVacation, value);
        }
        #endregion Properties

        #region Commands
        public ICommand ChangeDailyStatusCommand { get; }
        #endregion Commands

        internal Task InitializeCurrentStatus { get; set; }

        /// <summary>
        /// StatusName is what ChangeEmployeeStatus matches against the command parameter, and
        /// StatusValue is what LoadStatusValue matches against the stored description.
        /// </summary>
        private void InitializeStatuses()
        {
            AtWork = new Status { StatusName = "At work", StatusValue = "WORK" };
            Sick = new Status { StatusName = "Sick", StatusValue = "SICK" };
            OnVacation = new Status { StatusName = "On vacation", StatusValue = "LEAVE" };

            StatusList = new List<Status> { AtWork, Sick, OnVacation };
        }

        private async Task ChangeEmployeeStatus(string dailyStatus)
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // A new record is dated with DateTimeHelper.AsUtc(DateTime.Today); an existing
                // record keeps its date.
                _employeeStatus ??= new EmployeeDayStatus { StatusDate = DateTimeHelper.AsUtc(DateTime.Today) };

                // Matches the parameter to a StatusName ignoring case, so "sick" finds Sick and
                // yields "SICK". An unknown name yields null, and a null parameter throws here and
                // ends in the catch.
                var statusDescription = StatusList.FirstOrDefault(x => x.StatusName.ToLowerInvariant().Equals(dailyStatus.ToLowerInvariant()))?.StatusValue;

                _employeeStatus.DayStatus = new PublicKeyValuePair { Description = statusDescription };
                _employeeStatus.DayStatusId = null;
                _employeeStatus.DayStatus.Description = statusDescription;

                // An option already marked selected means today's status exists, so it is updated.
                // Otherwise the status is registered and the returned record replaces the local
                // one.
                if (StatusList.Any(x => x.IsSelected))
                {
                    await ManagerService.UpdateEmployeeStatus(_employeeStatus).ConfigureAwait(false);

                    TelemetryService.TrackActionEvent(
                        new SubmitMyStatusTelemetryAction(
                            _employeeStatus?.DayStatusId,
                            _employeeStatus?.DayStatus?.Description));
                }
                else
                {
                    _employeeStatus = await ManagerService.RegisterEmployeeStatus(_employeeStatus).ConfigureAwait(false);

                    TelemetryService.TrackActionEvent(
                        new SubmitMyStatusTelemetryAction(
                            _employeeStatus?.DayStatusId,
                            _employeeStatus?.DayStatus?.Description));
                }
                // Refreshes the selection from the saved record before any redirect to the
                // time-off page.
                LoadStatusValue(_employeeStatus);
                await RedirectToBookTimeoff(dailyStatus);
            }

            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task RedirectToBookTimeoff(string dailyStatus)
        {
            // Only the sick and vacation names lead to time off, compared ignoring case. "Sick"
            // maps to reason type "SCK" and "On vacation" to "VAC".
            if (dailyStatus?.ToLowerInvariant() == "on vacation" || dailyStatus?.ToLowerInvariant() == "sick")
            {
                var userRequests = await ManagerService.GetAbsenceRequestsForDay(DateTime.Today).ConfigureAwait(false);
                var reason = dailyStatus.Equals("Sick") ? "SCK" : "VAC";

                // True when there are no requests, or none that is both non-denied and of this
                // reason type. So one non-denied SCK request today stops the redirect for "Sick".
                var noDeniedTypedRequests = userRequests == null || !userRequests.Any(x => !string.Equals(x.Status, "Denied", StringComparison.OrdinalIgnoreCase) && x.Reason.Type == reason);
                if (noDeniedTypedRequests)
                {
                    Device.BeginInvokeOnMainThread(
                        async () => await NavigationService.NavigateAsync<BookTimeOffViewModel>().ConfigureAwait(false));
                }
            }
        }
        
        private void LoadStatusValue(EmployeeDayStatus dailyStatus)
        {
            // Clears every option, then selects the one whose StatusValue equals the description
            // ignoring case, so "leave" selects OnVacation. A null record leaves all three
            // cleared.
            foreach (var item in StatusList)
            {
                item.IsSelected = false;
                if (item.StatusValue.Equals(dailyStatus?.DayStatus?.Description, StringComparison.OrdinalIgnoreCase))
                {
                    item.IsSelected = true;
                }
            }

            // Raised for the three properties so views bound to them re-read the options whose
            // IsSelected changed.
            OnPropertyChanged(nameof(AtWork));
            OnPropertyChanged(nameof(Sick));
            OnPropertyChanged(nameof(OnVacation));
        }

        private async Task ResolveCurrentStatus()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // The local result is shown at once and may then be replaced by the manager
                // service's answer below.
                _employeeStatus = await _localApiService.GetEmployeeStatus(DateTime.Now).ConfigureAwait(false);

                if (_employeeStatus != null)
                {
                    Device.BeginInvokeOnMainThread(() => LoadStatusValue(_employeeStatus));
                }

                await ManagerService.GetEmployeeStatus(DateTime.Now)
                    .ContinueWith(task =>
                {
                    // ValidateTaskException is checked before task.Result is read. When it returns
                    // true or the manager has no status, the local result is kept.
                    if (!ValidateTaskException(task) && task.Result != null)
                    {
                        _employeeStatus = task.Result;
                        // The lambda reads the _employeeStatus field when it runs on the main
                        // thread, not the value it held when the call was queued.
                        Device.BeginInvokeOnMainThread(() => LoadStatusValue(_employeeStatus));
                    }
                    
                }).ConfigureAwait(false);

                // With no status anywhere, today's first non-denied absence request decides it: "SCK" gives
                // SICK, any other type gives LEAVE.
                if (_employeeStatus == null)
                {
                    var requestsForToday =
                        await ManagerService
                            .GetAbsenceRequestsForDay(DateTimeHelper.AsUtc(DateTime.Today))
                            .ConfigureAwait(false);

                    if (requestsForToday != null && requestsForToday.Any(x => !string.Equals(x.Status, "Denied", StringComparison.OrdinalIgnoreCase)))
                    {
                        // The first non-denied request supplies the type even when several exist.
                        // The derived record is registered, and the returned record is shown.
                        var reason = requestsForToday.First(x => !string.Equals(x.Status, "Denied", StringComparison.OrdinalIgnoreCase)).Reason.Type;
                        _employeeStatus = new EmployeeDayStatus
                        {
                            StatusDate = DateTime.Today,
                            DayStatusId = null,
                            DayStatus = new PublicKeyValuePair
                            {
                                Description = reason == "SCK" ? "SICK" : "LEAVE"
                            }
                        };

                        _employeeStatus = await ManagerService.RegisterEmployeeStatus(_employeeStatus)
                            .ConfigureAwait(false);

                        Device.BeginInvokeOnMainThread(() => LoadStatusValue(_employeeStatus));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from any step are only reported to telemetry; the busy flag is still
                // cleared in finally.
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
    }
}
