/*
 * Shows the line items of one invoice and lets the user pick some of them for a credit.
 * LoadLineItemsAsync fetches the items, copies the invoice currency and digits onto them and their
 * credits, and splits them into service groups of one-off and recurring charges. Selection runs
 * through CanSelectAsync, which refuses queued, in-progress, fully credited and over-two-year-old
 * lines, and the selection stays within one service. The credit command fetches credit rules for
 * the selected lines, stores them in the billing metadata service and opens the credit page. That
 * page's CreditRequestsUpdated message then clears the selection and marks the lines held in the
 * credit request queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    /// <summary>
    /// The line items of one invoice, grouped by service into one-off and recurring charges. Line
    /// items (or a whole service group) are selected for a credit; a line that is fully credited,
    /// has a credit in progress or is already queued for a credit cannot be selected. Credit
    /// loads the credit rules for the selected lines and opens the credit page, where the amount
    /// stays within what remains to be credited on those lines.
    /// </summary>
    public class PreviousInvoicesDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Rule type passed to GetBusinessRule when a credit is started.
        /// </summary>
        private const string CreditRuleType = "credit";

        /// <summary>
        /// Queue of credit requests not yet sent; lines in it count as in progress and cannot be
        /// selected again.
        /// </summary>
        private readonly ICreditRequestService _creditRequestService;
        private readonly IBilingMetadataService _bilingMetadataService;
        private readonly IFormatSource _dateTimeFormatSource;
        private Invoice _invoice;
        private ObservableCollection<LineItemGroup> _groupedNonRecurringLineItems = new ObservableCollection<LineItemGroup>();
        private ObservableCollection<LineItemGroup> _groupedRecurringLineItems = new ObservableCollection<LineItemGroup>();
        /// <summary>
        /// 0 for one-off, 1 for recurring; any other value makes the total zero and the tab count
        /// as empty.
        /// </summary>
        private int _selectedType;

        public PreviousInvoicesDetailsViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            ICreditRequestService creditRequestService,
            IToastMessageHelper toastMessageHelper,
            IDialogService dialogService,
            ITranslator translator,
            IBilingMetadataService bilingMetadataService,
            IFormatSourceFactory formatSourceFactory,
            ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            _creditRequestService = creditRequestService;
            _bilingMetadataService = bilingMetadataService;
            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();
            Title = Translator.Translate("PreviousInvoicesDetailsTitle");
            Category = CategoryType.Customer;

            // Selecting the invoice again only goes back one page.
            SelectInvoiceCommand = new AsyncCommand(() => NavigationService.NavigateBackAsync(true));
            SelectLineItemCommand = new Command<LineItem>(async item => await ExecuteSelectLineItemCommand(item).ConfigureAwait(false));
            SelectLineItemGroupCommand = new Command<LineItemGroup>(async group => await ExecuteSelectLineItemGroupCommand(group).ConfigureAwait(false));
            ShowCreditHistoryCommand = new Command<LineItem>(ExecuteShowCreditHistoryCommand);
            // Enabled only when not busy and at least one line is selected; RaiseTotals,
            // UpdateGroupSelection and SetIsBusy refresh this state.
            CreditCommand = new AsyncCommand(ExecuteCreditCommand, () => !IsBusy && SelectedLineItems.Any());

            // The credit page sends this message after queueing or sending credits; the handler is
            // posted to the main thread because it changes bound selection state, and Dispose
            // removes the subscription.
            MessagingCenter.Subscribe<PreviousInvoicesCreditViewModel>(this, "CreditRequestsUpdated", sender => Device.BeginInvokeOnMainThread(RefreshCreditState));
        }

        public AsyncCommand SelectInvoiceCommand { get; }

        public Command<LineItem> SelectLineItemCommand { get; }

        public Command<LineItemGroup> SelectLineItemGroupCommand { get; }

        public Command<LineItem> ShowCreditHistoryCommand { get; }

        public AsyncCommand CreditCommand { get; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.CreditPreviousBilling;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.PreviousInvoices;

        public Invoice Invoice
        {
            get => _invoice;
            set => SetProperty(ref _invoice, value);
        }

        public ObservableCollection<LineItemGroup> GroupedNonRecurringLineItems
        {
            get => _groupedNonRecurringLineItems;
            set
            {
                // Replacing a collection changes the counts, the total and the empty flag, so all
                // are raised together; changes inside a collection raise none of them.
                if (SetProperty(ref _groupedNonRecurringLineItems, value))
                {
                    RaiseTotals();
                }
            }
        }

        public ObservableCollection<LineItemGroup> GroupedRecurringLineItems
        {
            get => _groupedRecurringLineItems;
            set
            {
                if (SetProperty(ref _groupedRecurringLineItems, value))
                {
                    RaiseTotals();
                }
            }
        }

        /// <summary>
        /// 0 shows the one-off charges, 1 the recurring ones.
        /// </summary>
        public int SelectedType
        {
            get => _selectedType;
            set
            {
                if (SetProperty(ref _selectedType, value))
                {
                    OnPropertyChanged(nameof(TotalAmount));
                    OnPropertyChanged(nameof(IsSelectedTypeEmpty));
                }
            }
        }

        /// <summary>
        /// Counts line items, not groups: each group adds its own item count.
        /// </summary>
        public int NonRecurringCount => GroupedNonRecurringLineItems?.Sum(x => x.Count) ?? 0;

        public int RecurringCount => GroupedRecurringLineItems?.Sum(x => x.Count) ?? 0;

        public bool IsSelectedTypeEmpty => SelectedType == 0 ? NonRecurringCount == 0 : SelectedType == 1 ? RecurringCount == 0 : true;

        public string TotalAmount
        {
            get
            {
                var groups = SelectedType == 0 ? GroupedNonRecurringLineItems : SelectedType == 1 ? GroupedRecurringLineItems : null;
                var total = groups?.Sum(x => x.TotalAmount) ?? decimal.Zero;
                // Null while no invoice is loaded; otherwise the sum is formatted in the invoice
                // currency with its number of digits.
                return Invoice?.Currency.FormatValue(total, Invoice.NumberOfDigits);
            }
        }

        private void RaiseTotals()
        {
            OnPropertyChanged(nameof(NonRecurringCount));
            OnPropertyChanged(nameof(RecurringCount));
            OnPropertyChanged(nameof(TotalAmount));
            OnPropertyChanged(nameof(IsSelectedTypeEmpty));
            CreditCommand?.ChangeCanExecute();
        }

        /// <summary>
        /// Flattens both tabs into one sequence; either collection may be null.
        /// </summary>
        private IEnumerable<LineItem> AllLineItems =>
            (GroupedNonRecurringLineItems ?? Enumerable.Empty<LineItemGroup>()).Concat(GroupedRecurringLineItems ?? Enumerable.Empty<LineItemGroup>()).SelectMany(g => g);

        private IEnumerable<LineItem> SelectedLineItems => AllLineItems.Where(x => x.IsSelected);

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            // The cached customer context supplies the account checked on arrival; the invoice
            // itself comes as a navigation parameter.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            if (navigationParameters.TryGetValue("invoice", out Invoice invoice))
            {
                Invoice = invoice;
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Without a selected account nothing can be credited, so queued credits are dropped
            // and the user goes back to the category page.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                _creditRequestService.ClearAll();
                await NavigationService.NavigateBackTo<Core.Navigation.CategoryViewModel>().ConfigureAwait(false);
                return;
            }

            // Lines load only when none are loaded yet; coming back from the credit page keeps
            // them, and RefreshCreditState updates their state instead.
            if (Invoice != null && !AllLineItems.Any())
            {
                await LoadLineItemsAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Credits queued with "confirm and credit another" are sent only from the credit page;
        /// leaving the invoice drops them, so the user confirms that first.
        /// </summary>
        public override async Task<bool> OnNavigatingAway()
        {
            if (!_creditRequestService.CreditRequests.Any())
            {
                return true;
            }

            var leave = await NavigationService.TryDisplayConfirmationDialogWithDescription(
                "thl-warning",
                Translator.Translate("PleaseConfirmTitle"),
                Translator.Translate("LeavePageAndDiscardChangesMessage"),
                TelemetryEventId.DCreditLineItemDialog).ConfigureAwait(false);
            // Queued credits are dropped only when the user agrees to leave; declining keeps them
            // and stays on the page.
            if (leave)
            {
                _creditRequestService.ClearAll();
            }

            return leave;
        }

        public override void Dispose()
        {
            // Removes the constructor's subscription so a disposed page no longer reacts to credit
            // updates.
            MessagingCenter.Unsubscribe<PreviousInvoicesCreditViewModel>(this, "CreditRequestsUpdated");
            base.Dispose();
        }

        protected override Task SetIsBusy(bool busy)
        {
            // The credit command's CanExecute depends on IsBusy, so it is refreshed on the main
            // thread after the base has changed the flag.
            return base.SetIsBusy(busy).ContinueWith(task => Device.BeginInvokeOnMainThread(() => CreditCommand?.ChangeCanExecute()));
        }

        private async Task LoadLineItemsAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // A null response gives an empty list, which leaves both tabs empty.
                var lineItems = (await ManagerService.GetLineItems(Invoice.Id).ConfigureAwait(false))?.ToList() ?? new List<LineItem>();
                foreach (var lineItem in lineItems)
                {
                    // Each line and each of its credits gets the invoice currency and digits so
                    // their amounts format the same way as the invoice.
                    lineItem.Currency = Invoice.Currency;
                    lineItem.NumberOfDigits = Invoice.NumberOfDigits;
                    lineItem.DateDescription = GetDateDescription(lineItem);
                    // Lines already in the credit queue are marked so they cannot be selected
                    // again.
                    lineItem.IsInProgressLocally = _creditRequestService.ContainsLineItem(lineItem.Id);
                    foreach (var credit in lineItem.Credits ?? Enumerable.Empty<Credit>())
                    {
                        credit.Currency = Invoice.Currency;
                        credit.NumberOfDigits = Invoice.NumberOfDigits;
                    }
                }

                GroupedNonRecurringLineItems = GroupLineItems(lineItems.Where(x => !x.IsRecurring));
                GroupedRecurringLineItems = GroupLineItems(lineItems.Where(x => x.IsRecurring));
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// One group per ServiceId. Name, recurring flag and date come from the group's first line,
        /// with the invoice date when that line has no start date; Quantity is the number of lines.
        /// Example: three lines of service 12 give one group with Quantity 3.
        /// </summary>
        private ObservableCollection<LineItemGroup> GroupLineItems(IEnumerable<LineItem> lineItems)
        {
            return lineItems
                .GroupBy(x => x.ServiceId)
                .Select(group => new LineItemGroup(group)
                {
                    ServiceId = group.Key,
                    ServiceName = group.First().Description,
                    IsRecurring = group.First().IsRecurring,
                    DateTime = group.First().StartDate ?? Invoice.InvoiceDate,
                    Quantity = group.Count(),
                    Currency = Invoice.Currency,
                    NumberOfDigits = Invoice.NumberOfDigits
                })
                .ToObservableCollection();
        }

        private string GetDateDescription(LineItem lineItem)
        {
            var format = _dateTimeFormatSource.GetFormat();
            if (!lineItem.StartDate.HasValue)
            {
                return null;
            }

            // A range only when the end falls on another day than the start: 1 and 31 March give
            // "start - end", while an end on the same day or no end gives just the start date; no
            // start date gives null.
            return lineItem.EndDate.HasValue && lineItem.EndDate.Value.Date != lineItem.StartDate.Value.Date
                ? $"{lineItem.StartDate.Value.ToString(format)} - {lineItem.EndDate.Value.ToString(format)}"
                : lineItem.StartDate.Value.ToString(format);
        }

        /// <summary>
        /// Selecting a line that cannot be credited is refused with the reason; a selected line is
        /// cleared by tapping it again. Only lines of one service can be credited together.
        /// </summary>
        private async Task ExecuteSelectLineItemCommand(LineItem lineItem)
        {
            if (lineItem == null || IsBusy)
            {
                return;
            }

            // A second tap on a selected line deselects it without any checks.
            if (lineItem.IsSelected)
            {
                lineItem.IsSelected = false;
                UpdateGroupSelection();
                return;
            }

            if (!await CanSelectAsync(new[] { lineItem }).ConfigureAwait(false))
            {
                return;
            }

            // Lines of other services are deselected, so the selection always stays within one
            // service.
            foreach (var other in SelectedLineItems.Where(x => x.ServiceId != lineItem.ServiceId).ToList())
            {
                other.IsSelected = false;
            }

            lineItem.IsSelected = true;
            UpdateGroupSelection();
        }

        /// <summary>
        /// A service group selects every line of the service that can still be credited.
        /// </summary>
        private async Task ExecuteSelectLineItemGroupCommand(LineItemGroup group)
        {
            if (group == null || IsBusy)
            {
                return;
            }

            // Tapping a selected group clears every line in it, creditable or not.
            if (group.IsSelected)
            {
                foreach (var lineItem in group)
                {
                    lineItem.IsSelected = false;
                }

                UpdateGroupSelection();
                return;
            }

            // The group reason comes from its flags, and a credit in progress is reported before
            // already credited.
            if (!group.CanCredit)
            {
                await ShowCreditRefusalAsync(group.AnyLineItemHasCreditInProgress ? "CreditInProgressMessage" : "LineItemAlreadyCreditedMessage").ConfigureAwait(false);
                return;
            }

            // Only creditable lines are checked and selected; the rest stay unselected, and
            // UpdateGroupSelection still counts the group as selected.
            var creditable = group.Where(x => x.CanCredit).ToList();
            if (!await CanSelectAsync(creditable).ConfigureAwait(false))
            {
                return;
            }

            foreach (var other in SelectedLineItems.Where(x => x.ServiceId != group.ServiceId).ToList())
            {
                other.IsSelected = false;
            }

            foreach (var lineItem in creditable)
            {
                lineItem.IsSelected = true;
            }

            UpdateGroupSelection();
        }

        private async Task<bool> CanSelectAsync(IReadOnlyCollection<LineItem> lineItems)
        {
            // The checks run in this order and stop at the first match, so a line that is both
            // queued and fully credited reports only that it is queued.
            if (lineItems.Any(x => x.IsInProgressLocally || _creditRequestService.ContainsLineItem(x.Id)))
            {
                await ShowCreditRefusalAsync("LineItemAlreadyQueuedMessage").ConfigureAwait(false);
                return false;
            }

            if (lineItems.Any(x => x.HasCreditInProgress))
            {
                await ShowCreditRefusalAsync("CreditInProgressMessage").ConfigureAwait(false);
                return false;
            }

            if (lineItems.Any(x => x.IsFullyCredited))
            {
                await ShowCreditRefusalAsync("LineItemAlreadyCreditedMessage").ConfigureAwait(false);
                return false;
            }

            if (lineItems.Any(x => x.OlderThanTwoYears))
            {
                await ShowCreditRefusalAsync("LineItemOlderThanTwoYearsMessage").ConfigureAwait(false);
                return false;
            }

            // An empty set passes every check above yet is refused, without a message.
            return lineItems.Any();
        }

        private Task ShowCreditRefusalAsync(string messageKey)
            => DialogService.DisplayMessage(Translator.Translate("LblWarning"), Translator.Translate(messageKey), Translator.Translate("Ok"));

        private void UpdateGroupSelection()
        {
            foreach (var group in (GroupedNonRecurringLineItems ?? new ObservableCollection<LineItemGroup>()).Concat(GroupedRecurringLineItems ?? new ObservableCollection<LineItemGroup>()))
            {
                // Selected when the group has lines, all its creditable lines are selected and at
                // least one line is. Example: two creditable lines selected and one fully credited
                // line unselected gives true; a group with no creditable lines stays false because
                // none of its lines can be selected.
                group.IsSelected = group.Any() && group.Where(x => x.CanCredit).All(x => x.IsSelected) && group.Any(x => x.IsSelected);
            }

            CreditCommand?.ChangeCanExecute();
        }

        private void ExecuteShowCreditHistoryCommand(LineItem lineItem)
        {
            // Lines without credits open no dialog.
            if (lineItem?.Credits == null || !lineItem.Credits.Any())
            {
                return;
            }

            // Credits are listed newest first.
            var dialog = new CreditDialogViewModel(lineItem.Credits.OrderByDescending(x => x.CreateDate).ToList());
            NavigationService.TryDisplayDialogWithContent("thl-info-1", Translator.Translate("CreditHistoryTitle"), dialog);
        }

        /// <summary>
        /// Loads the credit rules of the selected lines and opens the credit page with a request
        /// for them.
        /// </summary>
        private async Task ExecuteCreditCommand()
        {
            // Taken once up front, so the rule request and the credit request use the same lines
            // even if the selection changes during the awaits.
            var selected = SelectedLineItems.ToList();
            if (!selected.Any())
            {
                return;
            }

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // Service and sale ids come from the first line, since the selection holds one
                // service; all selected line ids go with the rule request.
                var first = selected.First();
                var rules = await ManagerService.GetBusinessRule(
                    SelectedCentreLocation?.LocationNumber,
                    Context?.SelectedAccount?.Id,
                    first.ServiceId.ToString(),
                    first.ServiceSaleId.ToString(),
                    ruleType: CreditRuleType,
                    invoiceLineItemIds: selected.Select(x => x.Id).ToArray()).ConfigureAwait(false);

                // Without rules no credit can be set up, so an error is shown and the selection is
                // kept.
                if (rules == null)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("NoBusinessRulesMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }

                // Old metadata is cleared before the new rules are stored, and CategoryName below
                // is read back from the stored metadata.
                _bilingMetadataService.ClearMetadata();
                _bilingMetadataService.CreateMetadata(BuildMetadata.CreateMetadata(rules, false, false, null));

                // The group name is preferred over the line description; only the first line's tab
                // is searched for the group that holds it.
                var group = (first.IsRecurring ? GroupedRecurringLineItems : GroupedNonRecurringLineItems)?.FirstOrDefault(g => g.Contains(first));
                var creditRequest = new CreditRequest(selected)
                {
                    InvoiceId = Invoice.Id,
                    ServiceId = first.ServiceId.ToString(),
                    ServiceName = group?.ServiceName ?? first.Description,
                    CategoryName = _bilingMetadataService.BusinessRulesMetadata?.ProductDescription,
                    DateDescription = first.DateDescription,
                    Currency = Invoice.Currency,
                    NumberOfDigits = Invoice.NumberOfDigits
                };

                // "Confirm and credit another" is offered while other lines of the invoice could
                // still be credited after this request.
                var hasRemainingLineItemsToCredit = AllLineItems.Any(x => !x.IsSelected && x.CanCredit && !x.OlderThanTwoYears && !_creditRequestService.ContainsLineItem(x.Id));
                var parameters = new NavigationParameters
                {
                    { "creditRequest", creditRequest },
                    { "hasRemainingLineItemsToCredit ", hasRemainingLineItemsToCredit }
                };

                await NavigationService.NavigateAsync<PreviousInvoicesCreditViewModel>(parameters).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// After a credit was queued or sent, the queued lines are marked and the selection is
        /// cleared; once everything was sent the lines are read again to show the new credits.
        /// </summary>
        private async void RefreshCreditState()
        {
            // Every selection is cleared and the queued mark is recalculated from the queue, since
            // lines may have been added to it or removed from it.
            foreach (var lineItem in AllLineItems)
            {
                lineItem.IsSelected = false;
                lineItem.IsInProgressLocally = _creditRequestService.ContainsLineItem(lineItem.Id);
            }

            UpdateGroupSelection();

            // Only when the queue is empty are the lines loaded again to show the new credits;
            // while credits are still queued, the loaded lines are kept.
            if (!_creditRequestService.CreditRequests.Any() && Invoice != null)
            {
                await LoadLineItemsAsync().ConfigureAwait(false);
            }
        }
    }
}
