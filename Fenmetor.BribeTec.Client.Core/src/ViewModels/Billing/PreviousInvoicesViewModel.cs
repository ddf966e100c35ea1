/*
 * Lists the selected company's invoices at the selected centre one page at a time and lets the
 * user open one. On arrival the cached customer context is read. A context with no company id
 * sends the user to the customer picker; otherwise the first page is loaded, unless the list on
 * screen already belongs to that company. Search and Load more both go through LoadInvoicesAsync,
 * which keeps a paging cursor in _continuation, replaces or extends Invoices and sets HasMore.
 * Whether each command is enabled depends on IsBusy, HasMore and SelectedInvoice, so each of these
 * re-queries the commands when it changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    /// <summary>
    /// The selected company's invoices and credit notes at the selected centre, a page at a time
    /// and optionally narrowed by a search text. One invoice is selected and Continue opens its
    /// line items.
    /// </summary>
    public class PreviousInvoicesViewModel : BaseViewModel
    {
        /// <summary>
        /// Used when the "pageSize" setting is missing, not an integer, or not above zero.
        /// </summary>
        private const int DefaultPageSize = 20;

        private readonly IConfiguration _configuration;
        private ObservableCollection<Invoice> _invoices = new ObservableCollection<Invoice>();
        private Invoice _selectedInvoice;
        private string _filter;
        private bool _hasMore;
        /// <summary>
        /// Paging cursor of the current search. A reset replaces it, and every completed call moves
        /// it on by one page.
        /// </summary>
        private Continuation _continuation;
        /// <summary>
        /// Id of the company whose invoices are listed. It is set only after a load succeeds, so a
        /// failed load is tried again on the next arrival.
        /// </summary>
        private string _loadedAccountId;

        public PreviousInvoicesViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            IDialogService dialogService,
            IConfiguration configuration,
            ITranslator translator,
            ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            _configuration = configuration;
            Title = Translator.Translate("PreviousInvoicesTitle");
            Category = CategoryType.Customer;

            SearchInvoicesCommand = new AsyncCommand(ExecuteSearchInvoicesCommand, () => !IsBusy);
            LoadMoreCommand = new AsyncCommand(() => LoadInvoicesAsync(false), () => !IsBusy && HasMore);
            SelectInvoiceCommand = new Command<Invoice>(invoice => SelectedInvoice = invoice);
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, () => !IsBusy && SelectedInvoice != null);
            ChangeCustomerCommand = new AsyncCommand(() => NavigationService.NavigateAsync<CustomerPickerViewModel>());
        }

        public AsyncCommand SearchInvoicesCommand { get; }

        public AsyncCommand LoadMoreCommand { get; }

        public Command<Invoice> SelectInvoiceCommand { get; }

        public AsyncCommand ContinueCommand { get; }

        public AsyncCommand ChangeCustomerCommand { get; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.Default;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.PreviousInvoices;

        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }

        public ObservableCollection<Invoice> Invoices
        {
            get => _invoices;
            set
            {
                // The empty-state flag is raised only when a different collection is assigned.
                // LoadInvoicesAsync always assigns a new collection, even when it appends, so the
                // flag stays current.
                if (SetProperty(ref _invoices, value))
                {
                    OnPropertyChanged(nameof(IsInvoiceCollectionEmpty));
                }
            }
        }

        /// <summary>
        /// A null collection counts as empty.
        /// </summary>
        public bool IsInvoiceCollectionEmpty => !(Invoices?.Any() ?? false);

        /// <summary>
        /// True while the last page came back full, so another page may exist.
        /// </summary>
        public bool HasMore
        {
            get => _hasMore;
            set
            {
                if (SetProperty(ref _hasMore, value))
                {
                    LoadMoreCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// One invoice at a time; tapping the selected one again clears the selection.
        /// </summary>
        public Invoice SelectedInvoice
        {
            get => _selectedInvoice;
            set
            {
                // The old invoice is unflagged first. With A selected, choosing B unflags A and
                // flags B. Choosing A again passes the current value, so null is stored and no
                // invoice stays flagged.
                if (_selectedInvoice != null)
                {
                    _selectedInvoice.IsSelected = false;
                }

                SetProperty(ref _selectedInvoice, value == _selectedInvoice ? null : value);

                if (_selectedInvoice != null)
                {
                    _selectedInvoice.IsSelected = true;
                }

                ContinueCommand?.ChangeCanExecute();
            }
        }

        /// <summary>
        /// For example, a setting of "50" gives 50, while "0", "-3", "abc" or no setting give 20.
        /// </summary>
        private int PageSize => int.TryParse(_configuration?.GetString("pageSize"), out var size) && size > 0 ? size : DefaultPageSize;

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            // Context has to be filled here because OnNavigatedToAsync reads its selected account
            // next.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateAsync<CustomerPickerViewModel>().ConfigureAwait(false);
                return;
            }

            // Coming back from the details keeps the list; another company reloads it.
            if (_loadedAccountId != Context.SelectedAccount.Id)
            {
                // Returning from the details page with the same company skips this, so the loaded
                // pages and the selection are kept.
                await LoadInvoicesAsync(true).ConfigureAwait(false);
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // The commands' CanExecute checks read IsBusy, so they are re-queried on the main
            // thread once the base has changed the flag.
            return base.SetIsBusy(busy).ContinueWith(task => Device.BeginInvokeOnMainThread(() =>
            {
                SearchInvoicesCommand?.ChangeCanExecute();
                LoadMoreCommand?.ChangeCanExecute();
                ContinueCommand?.ChangeCanExecute();
            }));
        }

        private async Task ExecuteSearchInvoicesCommand()
        {
            await LoadInvoicesAsync(true).ConfigureAwait(false);
            // This runs after the load whether or not it succeeded, because LoadInvoicesAsync
            // handles its own errors.
            if (!string.IsNullOrEmpty(Filter))
            {
                TelemetryService.TrackActionEvent(new SearchTextPreviousInvoiceTelemetryAction(Filter));
            }
        }

        /// <summary>
        /// Loads the first page (a new search) or the next one. Amounts are shown in the currency
        /// of the selected centre.
        /// </summary>
        private async Task LoadInvoicesAsync(bool reset)
        {
            var accountId = Context?.SelectedAccount?.Id;
            // With no company there is nothing to query and the busy state is never touched.
            if (string.IsNullOrEmpty(accountId))
            {
                return;
            }

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // A new search, or Load more before any search, starts a fresh cursor at the
                // configured page size. It also clears the selection, since the selected invoice
                // may no longer be listed.
                if (reset || _continuation == null)
                {
                    _continuation = new Continuation(PageSize);
                    SelectedInvoice = null;
                }

                // A null result is treated as an empty page.
                var page = (await ManagerService.SearchInvoices(SelectedCentreLocation?.LocationNumber, accountId, _continuation, Filter).ConfigureAwait(false))?.ToList()
                           ?? new System.Collections.Generic.List<Invoice>();
                // Advanced after the call so that the next Load more asks for the following page.
                _continuation.NextPage++;

                foreach (var invoice in page)
                {
                    // Every invoice takes the centre's currency and digit count. When the centre
                    // has no price formatting, 2 digits are used.
                    invoice.Currency = SelectedCentreLocation?.Currency;
                    invoice.NumberOfDigits = SelectedCentreLocation?.PriceFormating ?? 2;
                }

                // Load more appends the page to what is shown; for example, 20 shown plus 20 new
                // give a new collection of 40. A reset shows only the new page.
                var invoices = reset ? page : (Invoices ?? new ObservableCollection<Invoice>()).Concat(page).ToList();
                Invoices = invoices.ToObservableCollection();
                // With a page size of 20, a page of 20 keeps HasMore true and a page of 13 turns
                // it off. If the last page is exactly full, the next load returns an empty page
                // and turns HasMore off.
                HasMore = page.Count >= _continuation.PageSize;
                _loadedAccountId = accountId;
            }
            catch (Exception ex)
            {
                // On failure a generic message is shown, the list keeps its previous items and
                // _loadedAccountId stays unchanged.
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // Always clears the busy flag, which re-enables the commands.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task ExecuteContinueCommand()
        {
            // The details page receives the selected invoice under "invoice". Continue is enabled
            // only while an invoice is selected, so it is not null here.
            var parameters = new NavigationParameters
            {
                { "invoice", SelectedInvoice }
            };

            await NavigationService.NavigateAsync<PreviousInvoicesDetailsViewModel>(parameters).ConfigureAwait(false);
        }
    }
}
