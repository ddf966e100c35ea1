/*
 * Lets the user review the pending volume sales, change or remove them, and submit them all at
 * once. On navigation the list is loaded from the shared volume sales service into a bindable
 * collection. Edit and Add move to other billing pages. Continue fills and shows a confirmation
 * dialog, and that dialog's submit command posts every sale through the manager service, then
 * clears the service's sales and billing metadata and returns to the category page. IsBusy gates
 * every command, and the SetIsBusy override refreshes their enabled state.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Extensions;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    public class VolumeSalesReviewViewModel : BaseViewModel
    {
        /// <summary>
        /// Built once in the constructor with its SubmitCommand bound to ExecuteConfirmCommand;
        /// ExecuteContinueCommand fills its title and totals before each display.
        /// </summary>
        public readonly VolumeSalesConfirmationDialogViewModel _confirmationDialogViewModel;
        private readonly IConfiguration _configuration;
        private readonly IVolumeSalesService _volumeSalesService;
        private readonly IBilingMetadataService _bilingMetadataService;
        private ObservableCollection<VolumeSale> _volumeSales;
        /// <summary>
        /// Replaced on each submit by SetCancellationToken, so it holds at most the token of the
        /// latest request.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private VolumeSale _selectedVolumeSale;

        public VolumeSalesReviewViewModel(
        INavigationService navigationService,
         INavigationStore navigationStore,
         ITranslator translator,
         IApiService managerService,
         IDialogService dialogService,
         ITelemetryService telemetryService,
         IConfiguration configuration,
         IVolumeSalesService volumeSalesService,
         IBilingMetadataService bilingMetadataService)
        : base(navigationService, navigationStore, managerService, null, translator, telemetryService, dialogService)
        {
            Category = CategoryType.Billing;
            Title = Translator.Translate(nameof(LocalizedStrings.ReviewVolumeSales));
            _configuration = configuration;
            _volumeSalesService = volumeSalesService;
            _bilingMetadataService = bilingMetadataService;

            _confirmationDialogViewModel = new VolumeSalesConfirmationDialogViewModel();
            // Submitting is disabled while busy, and SetIsBusy re-evaluates this once a submit
            // starts.
            _confirmationDialogViewModel.SubmitCommand = new AsyncCommand(ExecuteConfirmCommand, canExecute: () => !IsBusy);

            // Continue needs a non-empty list; this is re-checked when the collection is replaced,
            // after a delete and on busy changes.
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, canExecute: () => !IsBusy && (VolumeSales?.Any() ?? false));
            EditCommand = new AsyncCommand(ExecuteEditCommand, canExecute: () => !IsBusy && SelectedVolumeSale != null);
            AddNewSaleCommand = new AsyncCommand(ExecuteAddNewSaleCommand, canExecute: () => !IsBusy);
            DeleteCommand = new Command(ExecuteDeleteCommand, canExecute: () => !IsBusy && SelectedVolumeSale != null);
        }

        public AsyncCommand ContinueCommand { get; private set; }
        public AsyncCommand AddNewSaleCommand { get; private set; }
        public AsyncCommand EditCommand { get; private set; }
        public AsyncCommand NavigateBackCommand { get; private set; }
        public Command DeleteCommand { get; private set; }
        public Command ConfirmCommand { get; private set; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.VolumeSalesReview;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.VolumeSales;

        /// <summary>
        /// False both for a null collection and for an empty one.
        /// </summary>
        public bool HasVolumeSales => VolumeSales?.Any() ?? false;

        public ObservableCollection<VolumeSale> VolumeSales
        {
            get { return _volumeSales; }
            set
            {
                // HasVolumeSales and Continue depend on this reference, so they are refreshed only
                // when a different collection is assigned; adding or removing items does not pass
                // through here, which is why ExecuteDeleteCommand raises them itself.
                var hasChanged = SetProperty(ref _volumeSales, value);

                if (hasChanged)
                {
                    OnPropertyChanged(nameof(HasVolumeSales));

                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Selecting the item that is already selected clears the selection: tap A, and A is stored
        /// and flagged IsSelected; tap A again, and null is stored and A's flag is reset; tap B
        /// while A is selected, and A's flag is reset while B is stored and flagged.
        /// </summary>
        public VolumeSale SelectedVolumeSale
        {
            get { return _selectedVolumeSale; }
            set
            {
                if (_selectedVolumeSale != null)
                {
                    _selectedVolumeSale.SaleItem.IsSelected = false;
                }

                SetProperty(ref _selectedVolumeSale, value == _selectedVolumeSale ? null : value);

                if (_selectedVolumeSale != null)
                {
                    _selectedVolumeSale.SaleItem.IsSelected = true;
                }

                EditCommand?.ChangeCanExecute();
                DeleteCommand?.ChangeCanExecute();
            }
        }

        protected int PollingTimeout
        {
            get
            {
                var value = _configuration.GetString("jobStatusPollingTimeout");
                // Read from configuration on each access; a missing or non-integer value falls
                // back to 60 seconds.
                return int.TryParse(value, out var timeout) ? timeout : 60;
            }
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            // The cached customer context is kept for the location number sent with the submit
            // telemetry.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);
            // Reloaded on each arrival, so edits made on the sale page show up when returning
            // here.
            VolumeSales = _volumeSalesService?.VolumeSales?.ToObservableCollection();
        }

        public override async Task OnNavigatedFromAsync(INavigationParameters navigationParameters)
        {
            // Going through the setter also resets the IsSelected flag on the selected item.
            SelectedVolumeSale = null;
            // If no items remain in the service when leaving (all deleted), the stack is reset to
            // the item picker. This avoids going back to an empty review screen. A submit in
            // progress does its own navigation, so no reset is done while busy.
            if (!IsBusy && !(_volumeSalesService?.VolumeSales?.Any() == true))
            {
                await ResetToSelectBillingItemViewModel().ConfigureAwait(false);
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // The command refresh is posted to the main thread after the base busy change
            // finishes, since the continuation may run on a worker thread; the returned task
            // completes once the refresh is queued.
            return base.SetIsBusy(busy).ContinueWith(
                task => Device.BeginInvokeOnMainThread(
                () =>
                {
                    AddNewSaleCommand?.ChangeCanExecute();
                    EditCommand?.ChangeCanExecute();
                    DeleteCommand?.ChangeCanExecute();
                    ContinueCommand?.ChangeCanExecute();
                    _confirmationDialogViewModel.SubmitCommand?.ChangeCanExecute();
                }
                ));
        }

        private async Task ExecuteContinueCommand()
        {
            _confirmationDialogViewModel.Title = Translator.Translate(nameof(LocalizedStrings.PleaseConfirmTitle));
            // Sums TotalPriceExTax over all sales, e.g. 10.50 and 4.50 give 15.00; a null
            // collection gives 0. The location's currency formats it, with 2 decimals when no
            // PriceFormating value is reached.
            var totalPrice = _volumeSales?.Sum(x => x.SaleItem.TotalPriceExTax) ?? 0;

            _confirmationDialogViewModel.TotalSales = _volumeSales?.Count().ToString();
            _confirmationDialogViewModel.TotalPrice = SelectedCentreLocation?.Currency.FormatValue(totalPrice, SelectedCentreLocation?.PriceFormating ?? 2);
            // Not awaited; the submit happens later, through the dialog's SubmitCommand.
            NavigationService.TryDisplayDialogWithContent(
                            "th-building",
                            Translator.Translate(nameof(LocalizedStrings.PleaseConfirmTitle)),
                            _confirmationDialogViewModel);
        }

        private async Task ExecuteAddNewSaleCommand()
        {
            await ResetToSelectBillingItemViewModel().ConfigureAwait(false);
        }

        private async Task ExecuteConfirmCommand()
        {
            try
            {
                // Busy is raised before anything else so the submit and the other commands are
                // disabled at once; the finally block always lowers it again.
                await SetIsBusy(true).ConfigureAwait(false);
                // Starts a fresh timeout for this request and cancels any earlier one.
                SetCancellationToken();
                await NavigationService.PopDialog().ConfigureAwait(false);
                // Every sale's Id is set to null before the DTOs are built.
                _volumeSales?.ToList().ForEach(x => x.SaleItem.Id = null);
                var result = await ManagerService.AddVolumeSales(_volumeSales?.Select(x => x.SaleItem.ToDto()).ToList(), cancellationTokenSource.Token).ConfigureAwait(false);

                // On a false result the service still holds the sales, so the user stays on this
                // page and can retry.
                if (!result)
                {
                    await DialogService.DisplayMessage(Translator.Translate(nameof(LocalizedStrings.ErrorLabel)), Translator.Translate(nameof(LocalizedStrings.AddVolumeSalesErrorMessage)), Translator.Translate(nameof(LocalizedStrings.Ok))).ConfigureAwait(false);
                    Telemetry.TrackError(new Exception(Translator.Translate(nameof(LocalizedStrings.AddVolumeSalesErrorMessage))));

                    return;
                }

                TelemetryService.TrackActionEvent(new AddVolumeSalesTelemetryAction(Context?.LocationNumber,
                   _volumeSales?.Select(x => x.SaleItem.Id).ToArray(),
                   _volumeSales?.Select(x => x.SaleItem.Title).ToArray()));
                // Shared state is cleared only after the server accepted the sales.
                _volumeSalesService.ClearVolumeSales();
                _bilingMetadataService.ClearMetadata();

                await DialogService.DisplayMessage(Translator.Translate(nameof(LocalizedStrings.Success)), Translator.Translate(nameof(LocalizedStrings.AddVolumeSalesSuccessMessage)), Translator.Translate(nameof(LocalizedStrings.Ok))).ConfigureAwait(false);

                var parameters = new NavigationParameters
                {
                    {"isVolumeSales", true},
                    {"Category", this.Category},
                };
                // Returns to the category page with the same flag and category used when opening
                // the item picker.
                await NavigationService.NavigateBackToAsync<CategoryViewModel>(parameters, animated: true).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any exception thrown inside the try, including one raised if the request is
                // cancelled, gets the same error message as a false result.
                await DialogService.DisplayMessage(Translator.Translate(nameof(LocalizedStrings.ErrorLabel)), Translator.Translate(nameof(LocalizedStrings.AddVolumeSalesErrorMessage)), Translator.Translate(nameof(LocalizedStrings.Ok))).ConfigureAwait(false);
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task ExecuteEditCommand()
        {
            // Only the item's flag is reset here; the selection itself is cleared by
            // OnNavigatedFromAsync when this page is left.
            _selectedVolumeSale.SaleItem.IsSelected = false;
            var navigationParameters = new NavigationParameters
            {
                { "volumeSale", _selectedVolumeSale },
            };

            // Hands the sale instance itself to the sale page for editing.
            await NavigationService.NavigateAsync<VolumeSalesViewModel>(navigationParameters).ConfigureAwait(false);
        }

        private void ExecuteDeleteCommand()
        {
            // Removed from both the bound list and the service list, so leaving the page with
            // nothing left triggers the reset in OnNavigatedFromAsync.
            VolumeSales.Remove(_selectedVolumeSale);
            _volumeSalesService.VolumeSales.Remove(_selectedVolumeSale);
            // The backing field is cleared directly, which skips the setter's toggle and flag
            // logic, so the commands and HasVolumeSales are refreshed by hand below.
            _selectedVolumeSale = null;
            EditCommand?.ChangeCanExecute();
            DeleteCommand?.ChangeCanExecute();
            ContinueCommand?.ChangeCanExecute();
            OnPropertyChanged(nameof(HasVolumeSales));
        }

        private void SetCancellationToken()
        {
            // A token from a CancellationTokenSource can always be cancelled, so any existing
            // source is cancelled and disposed before it is replaced.
            if (cancellationTokenSource != null && cancellationTokenSource.Token.CanBeCanceled)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }

            cancellationTokenSource = new CancellationTokenSource();
            // With the default of 60 the token cancels 60 seconds after submit begins, counting
            // the dialog pop as well.
            cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(PollingTimeout));
        }

        private async Task ResetToSelectBillingItemViewModel()
        {
            var parameters = new NavigationParameters
            {
                {"isVolumeSales", true},
                {"Category", this.Category },
            };
            // Used by Add New Sale and by leaving an emptied list; the picker gets the same
            // isVolumeSales flag and category as the post-submit navigation.
            await NavigationService.NavigateWithClearingStackAsync<SelectBillingItemViewModel>(leaveFirstViewsCount: 1, leaveLastViewsCount: 0, navigationParameters: parameters, animated: true).ConfigureAwait(false);
        }
    }
}
