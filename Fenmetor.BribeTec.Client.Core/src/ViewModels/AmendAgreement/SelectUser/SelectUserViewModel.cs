/*
 * A page view model that lets the user pick one entry from a list supplied by the caller and hands
 * that choice back through a task the caller awaits. The caller passes a lookup function, optional
 * title, page identifier and telemetry root id as awaitable navigation parameters;
 * OnNavigatedToAsync stores them and loads the list with the current Filter. Search, return and
 * refresh all rerun the same lookup with Filter. Continue resolves the caller's task with the
 * selection and navigates back, and leaving the page resolves it with null, which is ignored if
 * Continue already set a result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectUser
{
    public class SelectUserViewModel : BaseViewModel
    {
        private SelectUserItem _selectedUser;
        /// <summary>
        /// Caller-supplied lookup that maps the filter text to the users to show; while it is null,
        /// GetUsers loads nothing.
        /// </summary>
        private Func<string, Task<IEnumerable<SelectUserItem>>> _getUsersFunc;
        private string _filter;

        private ObservableCollection<SelectUserItem> _users;
        /// <summary>
        /// Only the first TrySetResult on this source takes effect, so whichever of Continue or
        /// leaving the page runs first decides the caller's result.
        /// </summary>
        private TaskCompletionSource<SelectUserItem> _callerPageAwaitTaskCompletionSource;
        private string _pageIdentifier;

        private TelemetryRootEventId _telemetryRootEventId;

        public SelectUserViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService apiManagerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            IConfiguration configuration,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService,
                navigationStore,
                apiManagerService,
                toastMessageHelper,
                translator,
                telemetryService,
                dialogService)
        {
            Category = CategoryType.OfficeSpecificCustomerService;

            Users = new ObservableCollection<SelectUserItem>();

            // Continue is enabled only with a selection and while not busy; the SelectedUser
            // setter and SetIsBusy re-evaluate this.
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, () => SelectedUser != null && !IsBusy);
            RefreshCommand = new AsyncCommand(ExecuteRefreshCommand);

            // The reload task is not awaited here; GetUsers catches and logs its own errors.
            SearchCommand = new Command(() => GetUsers(Filter));
            ReturnCommand = new Command(() => GetUsers(Filter));
        }

        public AsyncCommand ContinueCommand { get; }

        public AsyncCommand RefreshCommand { get; }

        public Command SearchCommand { get; }

        public Command ReturnCommand { get; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.SelectUserPage;
        public override TelemetryRootEventId TelemetryRootEventId => _telemetryRootEventId;

        public string PageIdentifier
        {
            get => _pageIdentifier;
            set => SetProperty(ref _pageIdentifier, value);
        }

        public ObservableCollection<SelectUserItem> Users
        {
            get => _users;
            private set
            {
                // SetProperty returns true only on an actual change, and IsUsersCollectionEmpty is
                // re-announced only when the collection instance is replaced, not when items
                // inside it change.
                if (SetProperty(ref _users, value))
                {
                    OnPropertyChanged(nameof(IsUsersCollectionEmpty));
                }
            }
        }

        public SelectUserItem SelectedUser
        {
            get => _selectedUser;
            set
            {
                if (SetProperty(ref _selectedUser, value))
                {
                    ContinueCommand.ChangeCanExecute();
                }
            }
        }

        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        /// <summary>
        /// A null collection counts as empty, so a lookup that returns null leaves Users null and
        /// this true.
        /// </summary>
        public bool IsUsersCollectionEmpty => Users?.IsEmpty() ?? true;

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // The cast throws InvalidCastException unless the caller navigated with
            // AwaitableNavigationParameters of SelectUserItem.
            var awaitableParameters = (AwaitableNavigationParameters<SelectUserItem>)navigationParameters;
            _callerPageAwaitTaskCompletionSource = awaitableParameters.TaskCompletionSource;

            if (awaitableParameters.TryGetValue("telemetryRootEventId",
                out TelemetryRootEventId telemetryRootEventId))
            {
                _telemetryRootEventId = telemetryRootEventId;
            }

            // A missing or whitespace-only title falls back to the translated default.
            if (awaitableParameters.TryGetValue("selectUserPageTitle", out string titleParam) && !string.IsNullOrWhiteSpace(titleParam))
            {
                Title = titleParam;
            }
            else
            {
                Title = Translator.Translate("SelectUser");
            }

            if (awaitableParameters.TryGetValue("pageIdentifier", out string pageIdentifier))
            {
                PageIdentifier = pageIdentifier;
            }

            // With no lookup function supplied, no load happens and the list stays empty.
            if (awaitableParameters.TryGetValue("selectUserGetUsersFunc", out _getUsersFunc))
            {
                await GetUsers(Filter);
            }
        }

        public override Task OnNavigatedFromAsync(INavigationParameters navigationParameters)
        {
            // Leaving without Continue returns null to the caller; after Continue has run, this
            // call changes nothing.
            _callerPageAwaitTaskCompletionSource.TrySetResult(null);
            return base.OnNavigatedFromAsync(navigationParameters);
        }

        protected override async Task SetIsBusy(bool busy)
        {
            await base.SetIsBusy(busy);
            // Re-evaluated here so Continue is disabled while users are loading.
            ContinueCommand.ChangeCanExecute();
        }

        private async Task ExecuteRefreshCommand()
        {
            // The reload is started without awaiting, so the command completes before the users
            // arrive.
            GetUsers(Filter);
        }

        private async Task ExecuteContinueCommand()
        {
            // The result is set before navigating back so the null set later in
            // OnNavigatedFromAsync is ignored.
            _callerPageAwaitTaskCompletionSource.TrySetResult(SelectedUser);
            await NavigationService
                .NavigateBackAsync()
                .ConfigureAwait(false);
        }

        private async Task GetUsers(string filter)
        {
            try
            {
                if (_getUsersFunc != null)
                {
                    // Busy is set only when there is a lookup, but the finally block clears it on
                    // every path.
                    await SetIsBusy(true).ConfigureAwait(false);

                    var users = await _getUsersFunc(filter).ConfigureAwait(false);
                    Users = users?.ToObservableCollection();
                }
            }
            catch (Exception ex)
            {
                // Lookup failures are logged and swallowed, leaving the previous list in place.
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
    }
}
