/*
 * Lets the user credit one service line of a previous invoice. On arrival it reads a pending
 * CreditRequest from the navigation parameters and builds editable fields (quantity, total price,
 * notes) from the billing metadata service. It also fills the list of credit reasons. Choosing a
 * reason can show, hide or lock fields, and the total price is recalculated from the remaining
 * creditable amount. Continue fills the request and opens a shared confirmation dialog. From there
 * the user either submits every queued request through the credit request service or queues this
 * one and goes back to credit another line.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Fenmetor.BribeTec.Client.Core.Common;
    using Fenmetor.BribeTec.Client.Core.Extensions;
    using Fenmetor.BribeTec.Client.Core.Helpers;
    using Fenmetor.BribeTec.Client.Core.Navigation;
    using Fenmetor.BribeTec.Client.Core.Utils.Commands;
    using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
    using Fenmetor.BribeTec.Client.Services;
    using Fenmetor.BribeTec.Common;
    using Fenmetor.BribeTec.Common.Data;
    using Fenmetor.BribeTec.Common.Data.Billing;
    using Fenmetor.BribeTec.Common.Data.Service;
    using Fenmetor.BribeTec.Common.Exceptions;
    using Fenmetor.BribeTec.Common.Helpers;
    using Fenmetor.BribeTec.Common.Services;
    using Fenmetor.BribeTec.Common.Services.Configuration;
    using Fenmetor.BribeTec.Common.Telemetry;
    using Fenmetor.BribeTec.Common.TelemetryEvents;
    using Fenmetor.BribeTec.Diagnostics;
    using Fenmetor.BribeTec.Diagnostics.Events;
    using Xamarin.Forms;

    public class PreviousInvoicesCreditViewModel : BaseViewModel
    {
        /// <summary>
        /// One dialog instance is reused for every Continue. Its two buttons are bound to this view
        /// model's confirm methods, so they act on the current CreditRequest.
        /// </summary>
        public readonly CreditConfirmationDialogViewModel _creditConfirmationDialog;
        /// <summary>
        /// Telemetry id passed to the discard-changes confirmation shown when leaving the page.
        /// </summary>
        private const TelemetryEventId ConfirmDiscardChangesDialogTelemetryEventId = TelemetryEventId.DCreditLineItemDialog;
        private readonly ICreditRequestService _creditRequestService;
        private CreditRequest _creditRequest;
        private BusinessRuleField<string> _notes;
        private BusinessRuleField<decimal> _totalPrice;
        private BusinessRuleField<double?> _quantity;
        private BusinessRuleField<string> _summedTotal;
        private BusinessRuleField<string> _remainingAmountToCredit;
        private BusinessRuleField<decimal> _maximumQuantityToCredit;
        private RelationshipBooking _selectedCreditReason;
        private ObservableCollection<RelationshipBooking> _creditReasons;
        private IBilingMetadataService _bilingMetadataService;
        private string _categoryName;
        private string _serviceName;
        private bool _hasRemainingLineItemsToCredit;

        public PreviousInvoicesCreditViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ICreditRequestService creditRequestService,
            IDialogService dialogService,
            IConfiguration configuration,
            ITranslator translatorService,
            IBilingMetadataService bilingMetadataService,
            ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            Title = Translator.Translate("PreviousInvoicesCreditTitle");
            this.Category = CategoryType.Billing;
            this._creditRequestService = creditRequestService;
            this._bilingMetadataService = bilingMetadataService;
            this._creditConfirmationDialog = new CreditConfirmationDialogViewModel
            {
                ConfirmAndCreditAnotherItemCommand = new AsyncCommand(ExecuteConfirmAndCreditAnotherItemCommand),
                ConfirmCommand = new AsyncCommand(ExecuteConfirmCommand)
            };
            // The can-execute lambda is read again only when ChangeCanExecute is called. That is
            // why reason, quantity, price and busy changes each call it.
            this.ContinueCommand = new Command(async () => await this.ExecuteContinueAsync().ConfigureAwait(false), () => this.CanExecuteContinue);
        }

        public Command ContinueCommand { get; private set; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.VCreditPreviousInvoice;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.CreditPreviousInvoice;

        /// <summary>
        /// Number of decimal places for price fields. It falls back to 2 when no centre location or
        /// format is set.
        /// </summary>
        public int FormatPrice => this.SelectedCentreLocation?.PriceFormating ?? 2;

        public CreditRequest CreditRequest
        {
            get
            {
                return this._creditRequest;
            }

            set
            {
                SetProperty(ref this._creditRequest, value);
            }
        }

        public IBilingMetadataService BilingMetadataService
        {
            get
            {
                return this._bilingMetadataService;
            }

            set
            {
                SetProperty(ref this._bilingMetadataService, value);
            }
        }

        public BusinessRuleField<string> SummedTotal
        {
            get
            {
                return this._summedTotal;
            }

            set
            {
                SetProperty(ref this._summedTotal, value);
            }
        }

        public BusinessRuleField<string> RemainingAmountToCredit
        {
            get
            {
                return this._remainingAmountToCredit;
            }

            set
            {
                SetProperty(ref this._remainingAmountToCredit, value);
            }
        }

        public BusinessRuleField<decimal> MaximumQuantityToCredit
        {
            get
            {
                return this._maximumQuantityToCredit;
            }

            set
            {
                SetProperty(ref this._maximumQuantityToCredit, value);
            }
        }

        public string ServiceName
        {
            get
            {
                return this._serviceName;
            }

            set
            {
                SetProperty(ref this._serviceName, value);
            }
        }

        public string CategoryName
        {
            get
            {
                return this._categoryName;
            }

            set
            {
                SetProperty(ref this._categoryName, value);
            }
        }

        public RelationshipBooking SelectedCreditReason
        {
            get
            {
                return this._selectedCreditReason;
            }
            set
            {
                // The rules run only when the reason actually changes. They are applied before the
                // price is recalculated because the quantity and total price editability chosen
                // here decides which formula CalculateTotalPrice uses.
                if (SetProperty(ref this._selectedCreditReason, value))
                {
                    SetIsEditableForSelectedReason(this._selectedCreditReason?.Events?.OnSelect);

                    this.CalculateCreditTotalPrice();
                    this.ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        public BusinessRuleField<double?> Quantity
        {
            get
            {
                return this._quantity;
            }

            set
            {
                SetProperty(ref this._quantity, value);
            }
        }

        public BusinessRuleField<decimal> TotalPrice
        {
            get
            {
                return this._totalPrice;
            }

            set
            {
                SetProperty(ref this._totalPrice, value);
            }
        }

        public BusinessRuleField<string> Notes
        {
            get
            {
                return this._notes;
            }

            set
            {
                SetProperty(ref this._notes, value);
            }
        }

        public ObservableCollection<RelationshipBooking> CreditReasons
        {
            get
            {
                return this._creditReasons;
            }

            set
            {
                this.SetProperty(ref this._creditReasons, value);
            }
        }

        /// <summary>
        /// Continue needs a reason, a total price that passes validation and valid notes. Quantity
        /// only has to be valid while it is visible, so a hidden quantity never blocks the form.
        /// Continue is also disabled while a submit is running.
        /// </summary>
        private bool CanExecuteContinue => this.SelectedCreditReason != null &&
                                            this.TotalPrice.Validate() &&
                                            (this.Quantity.IsValid || !this.Quantity.IsVisible) &&
                                            this.Notes.IsValid &&
                                            !this.IsBusy;

        public override async Task<bool> OnNavigatingAway()
        {
           // The result of the discard-changes dialog is returned to the navigation layer, which
           // uses it to decide whether leaving goes ahead.
           return await this.ShowNavigateBackConfirmationDialogAsync().ConfigureAwait(false);
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            // Keeps the existing CreditRequest when the parameter is absent.
            if (navigationParameters.TryGetValue("creditRequest", out CreditRequest creditRequest))
            {
                this.CreditRequest = creditRequest;
            }

            if (navigationParameters.TryGetValue("hasRemainingLineItemsToCredit ", out bool hasRemainingLineItemsToCredit))
            {
                this._hasRemainingLineItemsToCredit = hasRemainingLineItemsToCredit;
            }

            // The customer context must be loaded before OnNavigatedToAsync checks it for a
            // selected account.
            this.Context = await this.GetCachedContext(CategoryType.Customer).ConfigureAwait(false);
            // The fields are built only after the context is loaded, using the centre's decimal
            // places and currency symbol.
            this.ResolveBusinessRuleFields(this._bilingMetadataService?.BusinessRulesMetadata, this.FormatPrice, this.SelectedCentreLocation?.Currency?.Symbol);
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // With no selected account there is no one to credit. All queued credit requests are
            // cleared and the user is sent back to the category page.
            if (string.IsNullOrEmpty(this.Context?.SelectedAccount?.Id))
            {
                this._creditRequestService.ClearAll();
                await this.NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // The continuation runs after the base busy flag changes, so Continue is re-evaluated
            // against the new IsBusy value.
            return base.SetIsBusy(busy).ContinueWith(task => { this.ContinueCommand?.ChangeCanExecute(); });
        }

        private void ResolveBusinessRuleFields(BusinessRulesMetadata businessRulesMetadata, int formatPrice, string currencySymbol)
        {
            // Without metadata no field is created, so the page keeps its previous fields or null.
            if (businessRulesMetadata == null)
            {
                return;
            }

            this.CategoryName = businessRulesMetadata.ProductDescription;
            this.ServiceName = businessRulesMetadata.Description;
            this.SummedTotal = BusinessRuleFieldFactory.CreateCreditPriceField(businessRulesMetadata.SummedTotal, formatPrice, currencySymbol);
            this.RemainingAmountToCredit = BusinessRuleFieldFactory.CreateCreditPriceField(businessRulesMetadata.RemainingAmountCredit, formatPrice, currencySymbol);
            // Maximum quantity and total price are built with the overload taking false instead of
            // a currency symbol, so they carry no symbol. Summed and remaining totals show the
            // symbol.
            this.MaximumQuantityToCredit = BusinessRuleFieldFactory.CreateCreditPriceField(businessRulesMetadata.MaximumQuantityCredit, formatPrice, false);
            this.Quantity = BusinessRuleFieldFactory.CreateQuantityField(businessRulesMetadata.Quantity, Translator.Translate("LblErrorMessageCreditQuantity"));
            this.TotalPrice = BusinessRuleFieldFactory.CreateCreditPriceField(businessRulesMetadata.TotalPrice, formatPrice, false);

            // Each call creates new field objects and attaches the handlers below to them.
            if (this.TotalPrice != null)
            {
                this.TotalPrice.ValueChanged += (sender, e) => { this.ContinueCommand?.ChangeCanExecute(); };
            }

            if (this.Quantity != null)
            {
                // A quantity change recomputes the total price. When the price is derived from
                // quantity, that change in turn refreshes Continue through the TotalPrice handler
                // above.
                this.Quantity.ValueChanged += (sender, e) => { this.CalculateCreditTotalPrice(); };
                this.Quantity.PropertyChanged += (sender, e) =>
                {
                    // Only validity and visibility changes matter here, because CanExecuteContinue
                    // reads just those two quantity properties.
                    if (e.PropertyName == nameof(this.Quantity.IsValid) || e.PropertyName == nameof(this.Quantity.IsVisible))
                    {
                        this.ContinueCommand.ChangeCanExecute();
                    }
                };
            }

            this.Notes = BusinessRuleFieldFactory.CreateNotesField(businessRulesMetadata.Notes);
            // Reasons are sorted by name. The collection stays null when the metadata has no
            // reasons.
            this.CreditReasons = businessRulesMetadata.CreditReasons?.OrderBy(x => x?.Name)?.ToObservableCollection();
            // Sets an initial price before any reason is chosen.
            this.CalculateCreditTotalPrice();
        }

        private void SetIsEditableForSelectedReason(List<UiFieldDto> selectedReasonRules)
        {
            // A reason without OnSelect rules leaves visibility and editability as they were.
            if (selectedReasonRules == null)
            {
                return;
            }

            // Each setting comes from the rule entry with that field's name. When there is no
            // entry, or the entry gives no value, the current setting is kept. SingleOrDefault
            // throws if two entries share the name.
            this.Quantity.IsVisible = selectedReasonRules.SingleOrDefault(x => x.Name == "Quantity")?.IsVisible ?? this.Quantity.IsVisible;
            this.Quantity.IsEditable = selectedReasonRules.SingleOrDefault(x => x.Name == "Quantity")?.IsEditable ?? this.Quantity.IsEditable;

            this.TotalPrice.IsEditable = selectedReasonRules.SingleOrDefault(x => x.Name == "TotalPrice")?.IsEditable ?? this.TotalPrice.IsEditable;
            // With quantity hidden and price locked, the user cannot change the amount, so it is
            // set to the whole remaining creditable amount, or 0 when that is unknown.
            if (!this.Quantity.IsVisible && !this.TotalPrice.IsEditable)
            {
                this.TotalPrice.Value = this._bilingMetadataService?.BusinessRulesMetadata?.RemainingAmountCredit?.Value ?? 0;
            }

            this.ContinueCommand.ChangeCanExecute();
        }

        private async Task<bool> ShowNavigateBackConfirmationDialogAsync()
        {
            var confirmationResult = await this.NavigationService.TryDisplayConfirmationDialogWithDescription(
                "thl-warning",
                Translator.Translate("PleaseConfirmTitle"),
                Translator.Translate("LeavePageAndDiscardChangesMessage"),
                ConfirmDiscardChangesDialogTelemetryEventId).ConfigureAwait(false);

            return confirmationResult;
        }

        private async Task ExecuteContinueAsync()
        {
            // Copies the form into the pending request. Quantity is sent as 0 whenever the
            // quantity field is not editable, even if it holds a value.
            this.CreditRequest.CreditReasonId = this.SelectedCreditReason.CreditReasonId;
            this.CreditRequest.Amount = this.TotalPrice.Value;
            this.CreditRequest.Quantity = this.Quantity.IsEditable ? this.Quantity.Value.GetValueOrDefault() : 0;
            this.CreditRequest.Comment = this.Notes.Value;
            this.CreditRequest.ServiceName = this.ServiceName;

            // The dialog gets a copy of the queued requests plus this one. The service itself gets
            // the request only when one of the dialog buttons is pressed.
            var creditRequests = this._creditRequestService.CreditRequests.ToList();

            creditRequests.Add(this.CreditRequest);

            var customerFullName = this.Context.AssociatedContact.FullName;
            // The localized message is a format string that receives the associated contact's full
            // name.
            this._creditConfirmationDialog.Message = string.Format(Translator.Translate("CreditConfirmationDialogMessage"), customerFullName);
            this._creditConfirmationDialog.CreditRequests = creditRequests;
            // The "credit another item" button is shown only when the caller said other line items
            // are left to credit.
            this._creditConfirmationDialog.IsConfirmAndCreditAnotherItemVisible = this._hasRemainingLineItemsToCredit;

            this.NavigationService.TryDisplayDialogWithContent("thl-warning", Translator.Translate("PleaseConfirmTitle"), this._creditConfirmationDialog);
        }

        private async Task ExecuteConfirmCommand()
        {
            // Ignores repeated taps while a submit is in progress.
            if (this.IsBusy)
            {
                return;
            }

            try
            {
                await this.SetIsBusy(true).ConfigureAwait(false);
                // The dialog is closed before submitting, so errors are reported in a separate
                // message dialog.
                await this.NavigationService.PopDialog().ConfigureAwait(false);

                // The request is queued first and then every queued request is submitted together,
                // including ones added earlier through ExecuteConfirmAndCreditAnotherItemCommand.
                this._creditRequestService.AddCreditRequest(this.CreditRequest);

                await this._creditRequestService.SubmitAllCreditRequests().ConfigureAwait(false);

                // Tells subscribers to "CreditRequestsUpdated" that the queued requests changed.
                MessagingCenter.Send(this, "CreditRequestsUpdated");

                this.TelemetryService.TrackActionEvent(new CreditPreviousInvoiceTelemetryAction(CreditRequest?.InvoiceId, CreditRequest?.ServiceId, CreditRequest?.ServiceName));
                await this.NavigationService.NavigateBackAsync(true).ConfigureAwait(false);
            }
            catch (CreditRequestServiceException e)
            {
                // For a credit service error the service's own message is shown. The request is
                // not removed from the queue in this branch.
                Telemetry.TrackError(e);
                await this.DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), e.Message, Translator.Translate("Ok")).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // For any other failure this request is removed from the queue if it is still
                // there, and a generic crediting error is shown.
                if (this._creditRequestService.CreditRequests.Contains(CreditRequest))
                {
                    this._creditRequestService.RemoveCreditRequest(CreditRequest);
                }

                Telemetry.TrackError(e);
                await this.DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("CreditingProcessErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // Runs on success and on both error paths, so the busy flag is always cleared and
                // Continue is re-evaluated.
                await this.SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private void CalculateCreditTotalPrice()
        {
            var remainingAmountToCredit = this._bilingMetadataService?.BusinessRulesMetadata?.RemainingAmountCredit?.Value;

            // Nothing is computed until both the TotalPrice field and the remaining amount exist.
            if (this.TotalPrice != null && remainingAmountToCredit.HasValue)
            {
                this.CalculateTotalPrice(remainingAmountToCredit);
            }
        }

        private void CalculateTotalPrice(decimal? remainingAmountToCredit)
        {
            var isQuantityEditable = this.Quantity != null && this.Quantity.IsEditable;
            var isTotalPriceEditable = this.TotalPrice.IsEditable;

            // The price is derived only when quantity can be edited and the price cannot.
            // Otherwise the price is reset to the remaining amount and any earlier value is
            // overwritten.
            if (isQuantityEditable && !isTotalPriceEditable)
            {
                if (remainingAmountToCredit.Value > 0 && (this.MaximumQuantityToCredit?.Value > 0))
                {
                    // Unit price times quantity. For example, a remaining amount of 90 with a
                    // maximum quantity of 3 and a quantity of 2 gives 90 / 3 * 2 = 60. An empty
                    // quantity counts as 0.
                    this.TotalPrice.Value = (remainingAmountToCredit.Value / this.MaximumQuantityToCredit.Value) * (decimal)this.Quantity.Value.GetValueOrDefault();
                }
                else
                {
                    // A zero or negative remaining amount, or a missing or zero maximum quantity,
                    // gives 0. This also avoids dividing by zero.
                    this.TotalPrice.Value = 0;
                }
            }
            else
            {
                this.TotalPrice.Value = remainingAmountToCredit.Value;
            }
        }

        private async Task ExecuteConfirmAndCreditAnotherItemCommand()
        {
            if (this.IsBusy)
            {
                return;
            }

            // Only queues the request; nothing is submitted. It is sent later with the rest when
            // ExecuteConfirmCommand submits all queued requests.
            this._creditRequestService.AddCreditRequest(this.CreditRequest);

            MessagingCenter.Send(this, "CreditRequestsUpdated");

            await this.NavigationService.PopDialog().ConfigureAwait(false);
            // Returns to the previous page so another line item can be chosen.
            await this.NavigationService.NavigateBackAsync(true).ConfigureAwait(false);
        }
    }
}
