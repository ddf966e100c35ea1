/*
 * Loads the IT ticketing workflows for the category chosen by a navigation item. The user can
 * narrow the list with a text filter and pick one, and the choice then goes to the ticketing
 * service before moving on to the ticket description page. Arriving by navigation sets the item
 * and, for some categories, a cached context. GetWorkflows maps the item to a workflow category,
 * and AssignWorkflows fetches and filters the list while the busy flag is set. The category is
 * kept in a field because both loading and continuing read it, and Continue is re-evaluated on
 * every selection change and every busy change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Services;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing
{
    public class WorkflowSelectionViewModel : BaseViewModel
    {
        /// <summary>
        /// A filter of one or two characters neither passes the search command's check nor triggers
        /// a reload; an empty filter or one of three or more characters does.
        /// </summary>
        private const int MinimumRequiredFilterLength = 3;
        private readonly IItTicketingService _itTicketingService;
        private readonly IApiService _managerService;

        private ObservableCollection<ItTicketingServiceData> _workflows;
        private ItTicketingServiceData _selectedItem;
        private string _filter;
        /// <summary>
        /// Set by GetWorkflows and read by AssignWorkflows and ExecuteContinueCommand, so a load
        /// must have run before Continue is used.
        /// </summary>
        private WorkflowCategory _workflowCategory;

        public WorkflowSelectionViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService apiService,
            IToastMessageHelper toastMessageHelper,
            IItTicketingService itTicketingService,
            ITranslator translatorService,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(
                navigationService,
                navigationStore,
                apiService,
                toastMessageHelper,
                translatorService,
                telemetryService,
                dialogService)
        {
            // The command argument only gates execution, and the search itself reads the Filter
            // property. For example "vp" is rejected, while "vpn" or an empty box runs a search.
            SearchCommand = new AsyncCommand<string>(
                text => ExecuteSearchCommand(),
                text => string.IsNullOrEmpty(text) || text.Length >= MinimumRequiredFilterLength);
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, () => SelectedItem != null && !IsBusy);

            _itTicketingService = itTicketingService;
            _managerService = apiService;
        }

        public AsyncCommand<string> SearchCommand { get; private set; }
        public AsyncCommand ContinueCommand { get; private set; }
        /// <summary>
        /// A navigation item titled "ITHelp" marks the report-issue flow; any other title is
        /// tracked as submitting a request.
        /// </summary>
        public override TelemetryEventId TelemetryEventId => NavigationItem.Title == "ITHelp"
        ? TelemetryEventId.ViewedItTicketingReportIssue
        : TelemetryEventId.ViewedItTicketingSubmitRequest;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.TapsItTicketingQueues;

        public ItTicketingServiceData SelectedItem
        {
            get => _selectedItem;
            set
            {
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = false;
                }

                // Assigning the item that is already selected clears the selection, so tapping a
                // row twice toggles it off. Tapping row B while row A is selected clears A's
                // IsSelected flag above and marks B below.
                SetProperty(ref _selectedItem, value == _selectedItem ? null : value);

                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = true;
                }

                // Continue's can-execute depends on the selection, so it is re-evaluated after
                // every change.
                ContinueCommand?.ChangeCanExecute();
            }
        }

        public bool IsCollectionEmpty => this.Workflows == null || !this.Workflows.Any();

        public ObservableCollection<ItTicketingServiceData> Workflows
        {
            get => _workflows;
            set
            {
                // IsCollectionEmpty is computed from Workflows, so replacing the collection must
                // also announce that property.
                SetProperty(ref _workflows, value, null, "Workflows");
                OnPropertyChanged(nameof(IsCollectionEmpty));
            }
        }

        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        /// <summary>
        /// Holds the task of the load started by GetWorkflows, so the load can be awaited.
        /// </summary>
        internal Task Initialized { get; set; }

        internal Task InitializedSearch { get; set; }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);

            // A navigation item in the parameters always leads to a load. Without one, a load
            // happens only when "shouldReloadSection" is passed and an item from an earlier visit
            // is still set; otherwise the method returns and leaves the list as it is.
            if (navigationParameters.TryGetValue("navigationItem", out NavigationItem navigationItem))
            {
                NavigationItem = navigationItem;
            }
            else if (!navigationParameters.ContainsKey("shouldReloadSection") || NavigationItem == null)
            {
                return;
            }

            // Centre and Customer views need a cached context for the item's category.
            // ExecuteContinueCommand later reads the selected account from this context.
            if (Category == CategoryType.Centre || Category == CategoryType.Customer)
            {
                this.Context = await GetCachedContext(NavigationItem.Category).ConfigureAwait(false);
            }

            // Not awaited here; the load task is stored in Initialized instead.
            GetWorkflows();
        }

        protected override Task SetIsBusy(bool busy)
        {
            // Continue's can-execute reads IsBusy, so the command is re-evaluated after the base
            // busy change has finished.
            return base.SetIsBusy(busy).ContinueWith(task =>
            {
                ContinueCommand?.ChangeCanExecute();
            });
        }

        private Task ExecuteSearchCommand()
        {
           return SearchWorkFlows();
        }

        private async Task SearchWorkFlows() 
        { 
            var filterBefore = Filter;
            // The list reloads when Filter has at least three characters, or when it is null or
            // empty, which restores the unfiltered list. A non-empty filter shorter than three
            // characters leaves the current list unchanged.
            if ((filterBefore == Filter && Filter?.Length >= MinimumRequiredFilterLength) || string.IsNullOrEmpty(Filter))
            {
                await AssignWorkflows().ConfigureAwait(false);
            }
        }

        private void GetWorkflows()
        {
            this.Title = NavigationItem.Title == "ITHelp" ? Translator.Translate("ReportIssueTitle") : Translator.Translate("SubmitRequestTitle");
            // Ticketing is the fallback for any category not matched below.
            _workflowCategory = WorkflowCategory.Ticketing;
            // Each category chooses its request or issue variant from the child view identifier,
            // and any identifier other than the request one selects the issue variant. For
            // example, a Centre item with "CentreRequestItService" gives CentreRequest, and any
            // other identifier gives CentreIssue.
            if (NavigationItem.Category == CategoryType.Customer)
            {
                _workflowCategory = NavigationItem.ChildViewIdentitifer == "CustomerRequestItService" ? WorkflowCategory.Ticketing : WorkflowCategory.ReportIssue;
            }
            else if (NavigationItem.Category == CategoryType.Centre)
            {
                _workflowCategory = NavigationItem.ChildViewIdentitifer == "CentreRequestItService" ? WorkflowCategory.CentreRequest : WorkflowCategory.CentreIssue;
            }
            else if (NavigationItem.Category == CategoryType.Personal)
            {
                _workflowCategory = NavigationItem.ChildViewIdentitifer == "PersonalRequestItService"
                    ? WorkflowCategory.PersonalRequest
                    : WorkflowCategory.PersonalReportIssue;
            }

            this.Initialized = AssignWorkflows();
        }

        private async Task AssignWorkflows() 
        {
            try
            {
                await this.SetIsBusy(true).ConfigureAwait(false);

                // The whole category list is fetched again on every search, and filtering happens
                // locally below.
                var workflows = await this._itTicketingService.GetWorkflows(_workflowCategory).ConfigureAwait(false);

                // A whitespace-only filter counts as no filter, and a null result skips filtering.
                var neetToFilterWorkflows = !string.IsNullOrWhiteSpace(_filter) && workflows != null;
                // Matching is a case-insensitive substring test with trailing spaces trimmed from
                // the filter, and workflows without a name are dropped. For example "VPN " becomes
                // "vpn" and matches "Remote VPN access".
                var filteredWorkflows = !neetToFilterWorkflows
                    ? workflows
                    : workflows.Where(x =>
                            !string.IsNullOrEmpty(x.ServiceRequestTypeName) &&
                            x.ServiceRequestTypeName.ToLowerInvariant().Contains(Filter.ToLowerInvariant().TrimEnd(' '))).ToList();
                // A null result still produces an empty collection, so IsCollectionEmpty reports
                // true.
                Workflows = filteredWorkflows != null
                    ? new ObservableCollection<ItTicketingServiceData>(filteredWorkflows)
                    : new ObservableCollection<ItTicketingServiceData>();
            }
            catch (Exception ex)
            {
                // Failures are only sent to telemetry, and the previous Workflows value stays in
                // place.
                await this.TelemetryService.TrackError(ex);
            }
            finally
            {
                // Runs after a failure as well, so the busy flag and Continue's state are
                // restored.
                await this.SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task ExecuteContinueCommand()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // The selected workflow's id and name are recorded first, before the account
                // lookup, and recorded again below with the company.
                await this._itTicketingService.SetWorkflowInfo(this._selectedItem.ServiceRequestTypeId, this._selectedItem.ServiceRequestTypeName).ConfigureAwait(false);

                Account company = null;
                // Only the Ticketing and ReportIssue categories attach the selected account's
                // extended details; all other categories pass a null company. This step reads the
                // context that OnNavigatingToAsync loads.
                if (_workflowCategory == WorkflowCategory.ReportIssue || _workflowCategory == WorkflowCategory.Ticketing)
                {
                    company = Account.FromDto(await this._managerService.GetAccountExtended(this.Context.SelectedAccount.Id).ConfigureAwait(false));
                }

                await this._itTicketingService.SetWorkflowInfo(_selectedItem.ServiceRequestTypeId, _selectedItem.ServiceRequestTypeName, company).ConfigureAwait(false);

                var navigationParameters = new NavigationParameters
                {
                    { "navigationItem", NavigationItem }
                };
                // The navigation item is passed on so the next page knows which flow it belongs
                // to.
                await NavigationService.NavigateAsync<TicketDescriptionViewModel>(navigationParameters).ConfigureAwait(false);

                // Clearing the selection after navigation resets the row's IsSelected flag and
                // disables Continue for when the user returns to this page.
                this.SelectedItem = null;
            }
            catch (Exception ex)
            {
                // An error in any step, including the account lookup or navigation, is tracked,
                // and the page stays where it is.
                await this.TelemetryService.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
    }
}
