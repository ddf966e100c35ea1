/*
 * Scopes the shared ticket list to the currently selected customer account. Each CRM query uses
 * the account's own id. Samanage queries use a separate Titan company id, which is read from the
 * account's external references at the start of every resetting load. After the base load, the
 * account id is recorded. When the user returns from the customer picker,
 * GetShouldReloadDataOnNavigatedBack compares that recorded id with the customer context held by
 * the navigation service.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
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
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets
{
    public class ViewAllCompanyTicketsViewModel : ViewAllTicketsBaseViewModel
    {
        /// <summary>
        /// Account id used by the last resetting load, which is the baseline for deciding on a
        /// reload when navigating back.
        /// </summary>
        private string _currentCompanyId;
        /// <summary>
        /// Titan company id of the current account, sent as CompanyId in Samanage searches. It is
        /// null when the account has no matching reference.
        /// </summary>
        private string _titanCompanyId;

        public ViewAllCompanyTicketsViewModel(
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
            // Sets the company category and wires the picker command. ConfigureAwait(false) means
            // the navigation may resume off the UI thread.
            Category = CategoryType.Company;
            NavigateToCustomerPickerCommand = new Command(async () => await ExecuteNavigateToCustomerPickerCommand().ConfigureAwait(false));
        }

        public ICommand NavigateToCustomerPickerCommand { get; }

        protected override async Task LoadDataForAllSourcesAsync(bool resetDataSources)
        {
            // The Titan id is resolved before the base load runs, so any Samanage query issued
            // during that load sees the current account's id rather than the previous one.
            if (resetDataSources)
            {
                // FirstOrDefault takes the first external reference whose SystemName equals the
                // literal exactly, which is case-sensitive. A null account, a null reference list
                // or no match each leave _titanCompanyId null.
                var account = await ManagerService.GetAccountExtended(Context.SelectedAccount.Id).ConfigureAwait(false);

                // Grab the Titan Company Id
                _titanCompanyId = account?.ExternalReferenceIds?.FirstOrDefault(x => x.SystemName.Equals("Titan/Company/CompanyID"))?.Identifier;
            }

            // The account id is recorded only after the base load finishes. A non-resetting load
            // leaves both ids untouched.
            await base.LoadDataForAllSourcesAsync(resetDataSources).ConfigureAwait(false);

            if (resetDataSources)
            {
                _currentCompanyId = Context.SelectedAccount.Id;
            }
        }

        protected override async Task<bool> GetShouldReloadDataOnNavigatedBack()
        {
            // The customer context is read from the navigation service, where the picker's choice
            // lives, rather than from this view model's own Context.
            var accountContext = await NavigationService.GetViewContext<AccountContext>(ContextType.Customer).ConfigureAwait(false);

            // True when the picked account differs from the recorded one. For example, a missing
            // context with a recorded id "X" gives null != "X", which is true, so the list
            // reloads.
            return accountContext?.SelectedAccount?.Id != _currentCompanyId;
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
            // CRM tickets are filtered by both the context's location number and the CRM account
            // id. Null-conditional access leaves a filter null when the context or account is
            // absent.
            var request = new OperationsSearchServiceRequest(query, CancellationTokenSource)
            {
                Source = TicketSource.Dynamics,
                LocationNumbers = Context?.LocationNumber,
                CompanyId = Context?.SelectedAccount?.Id,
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
            // Samanage needs the Titan id here instead of the CRM account id, plus the Company
            // tag. If no Titan id was found, CompanyId is null.
            var request = new OperationsSearchServiceRequest(query, CancellationTokenSource)
            {
                Source = TicketSource.Samanage,
                LocationNumbers = Context?.LocationNumber,
                CompanyId = _titanCompanyId,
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
                Tags = new[] { Fenmetor.BribeTec.Common.Data.Tickets.Enum.TicketTag.Company }.AsEnumerable()
            };

            return ManagerService.SearchServiceRequests(request);
        }

        private async Task ExecuteNavigateToCustomerPickerCommand()
        {
            // Opens the customer picker. The choice is checked on return by
            // GetShouldReloadDataOnNavigatedBack.
            await NavigationService.NavigateAsync<CustomerPickerViewModel>().ConfigureAwait(false);
        }
    }
}
