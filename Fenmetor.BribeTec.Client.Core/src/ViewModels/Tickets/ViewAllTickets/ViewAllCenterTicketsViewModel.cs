/*
 * Scopes the shared ticket list to a single centre: it searches CRM (Dynamics) and Samanage
 * tickets filtered by the selected centre's location number. It remembers which centre the last
 * full reload used, so that coming back from the centre picker only triggers a reload when the
 * selection changed. The order matters here: LoadDataForAllSourcesAsync records the centre id only
 * after the base load completes, and GetShouldReloadDataOnNavigatedBack compares against that
 * recorded value.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels.CentrePicker;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Tickets;
using Fenmetor.BribeTec.Common.Data.Tickets.Enum;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets
{
    public class ViewAllCenterTicketsViewModel : ViewAllTicketsBaseViewModel
    {
        /// <summary>
        /// Centre id captured at the last resetting load. It is compared with the current selection
        /// when the user navigates back.
        /// </summary>
        private string _currentCenterId;

        public ViewAllCenterTicketsViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            IFormatSourceFactory formatSourceFactory,
            IConfiguration configuration,
            ITranslator translatorService,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IDeviceHelper deviceHelper)
            : base(navigationService,
                navigationStore,
                managerService,
                toastMessageHelper,
                formatSourceFactory,
                configuration,
                translatorService,
                telemetryService,
                dialogService,
                deviceHelper)
        {
            // Tags this view model with the centre category before any command or load runs.
            Category = CategoryType.Centre;
            
            // ConfigureAwait(false) lets the navigation continue off the UI thread, so any UI work
            // after it must marshal back itself.
            NavigateToPickerCommand = new Command(async () => await ExecuteNavigateToPickerCommand().ConfigureAwait(false));
        }

        public Command NavigateToPickerCommand { get; }

        /// <summary>
        /// Reload is needed whenever the recorded id and the selected location's Id differ. For
        /// example, recorded "A" and picker choice "B" gives true, and if both are null the result
        /// is false. The method has no await, so it completes synchronously.
        /// </summary>
        protected override async Task<bool> GetShouldReloadDataOnNavigatedBack()
        {
            return _currentCenterId != SelectedCentreLocation?.Id;
        }

        protected override async Task LoadDataForAllSourcesAsync(bool resetDataSources)
        {
            // The base load runs first. The centre id is recorded only after it finishes, so a
            // failed load leaves the previous id in place.
            await base.LoadDataForAllSourcesAsync(resetDataSources).ConfigureAwait(false);

            // A non-resetting load keeps the recorded id as it was, because only a reset counts as
            // switching to a new centre.
            if (resetDataSources)
            {
                _currentCenterId = Context.LocationNumber;
            }
        }

        protected async Task ExecuteNavigateToPickerCommand()
        {
            // On return from the picker, GetShouldReloadDataOnNavigatedBack decides whether the
            // new choice requires fresh data.
            await NavigationService.NavigateAsync<CentrePickerViewModel>().ConfigureAwait(false);
        }

        protected override Task<IEnumerable<Ticket>> RetrieveCrmTickets(
            string query, 
            IEnumerable<TicketStatus> statuses, 
            DateTime? toDate, 
            DateTime? fromDate, 
            QueryOrder? createDateQueryOrder, 
            Continuation continuationToken,
            DateTime? resolvedDateFrom = null,
            DateTime? resolvedDateTo = null,
            QueryOrder? resolvedDateQueryOrder = null,
            DateTime? closedDateFrom = null,
            DateTime? closedDateTo = null,
            QueryOrder? closedDateQueryOrder = null
            )
        {
            // CRM search is filtered by the selected centre's location number. With no centre
            // selected, LocationNumbers is null, and all other filters pass straight through from
            // the caller.
            var request = new OperationsSearchServiceRequest(query, CancellationTokenSource)
            {
                Source = TicketSource.Dynamics,
                LocationNumbers = SelectedCentreLocation?.LocationNumber,
                StatusReasonIds = statuses,
                CreatedFrom = fromDate,
                CreatedTo = toDate,
                CreateDateOrder = createDateQueryOrder,
                Token = continuationToken,
                ResolvedDateFrom = resolvedDateFrom,
                ResolvedDateTo = resolvedDateTo,
                ResolvedDateQueryOrder = resolvedDateQueryOrder,
                ClosedDateFrom = closedDateFrom,
                ClosedDateTo = closedDateTo,
                ClosedDateQueryOrder = closedDateQueryOrder
            };

            return ManagerService.SearchServiceRequests(request);
        }

        protected override Task<IEnumerable<Ticket>> RetrieveSamanageTickets(
            string query, 
            DateTime? toDate, 
            DateTime? fromDate, 
            TicketStatus state, 
            QueryOrder? createDateQueryOrder, 
            ODataQueryOperator stateQueryOperator,
            Continuation continuationToken,
            DateTime? resolvedDateFrom = null,
            DateTime? resolvedDateTo = null,
            QueryOrder? resolvedDateQueryOrder = null,
            DateTime? closedDateFrom = null,
            DateTime? closedDateTo = null,
            QueryOrder? closedDateQueryOrder = null
            )
        {
            // Unlike the CRM query, Samanage takes a single state with a comparison operator
            // instead of a status list. It also adds the Centre tag on top of the location filter.
            var request = new OperationsSearchServiceRequest(query, CancellationTokenSource)
            {
                Source = TicketSource.Samanage,
                LocationNumbers = SelectedCentreLocation?.LocationNumber,
                CreatedFrom = fromDate,
                CreatedTo = toDate,
                State = state,
                CreateDateOrder = createDateQueryOrder,
                StateQueryOperator = stateQueryOperator,
                Token = continuationToken,
                ResolvedDateFrom = resolvedDateFrom,
                ResolvedDateTo = resolvedDateTo,
                ResolvedDateQueryOrder = resolvedDateQueryOrder,
                ClosedDateFrom = closedDateFrom,
                ClosedDateTo = closedDateTo,
                ClosedDateQueryOrder = closedDateQueryOrder,
                Tags = new[] { Fenmetor.BribeTec.Common.Data.Tickets.Enum.TicketTag.Centre }.AsEnumerable()
            };

            return ManagerService.SearchServiceRequests(request);
        }
    }
}
