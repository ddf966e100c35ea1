/*
 * Collects the first step of an expense inquiry and hands it on by navigation. Currencies are
 * loaded once, on first arrival, with the centre's currency preselected. Each of the two
 * validatable fields raises PropertyChanged, which Field_PropertyChanged turns into a CanExecute
 * refresh of Continue; SetIsBusy refreshes Continue too. Continue validates both fields, reads the
 * user from the local API service and passes an ExpenseInquiryContext to AddFileDocumentViewModel
 * under the "ExpenseInquiryContext" key.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.ExpenseInquiry
{
    /// <summary>
    /// First step of an expense inquiry: currency and amount (both required), claim reference and
    /// description. Continue carries them, with the user's contact details, to the receipt files
    /// step (AddFileDocumentViewModel).
    /// </summary>
    public class ExpenseInquiryViewModel : BaseViewModel
    {
        /// <summary>
        /// An amount of money: digits with at most two decimals.
        /// </summary>
        private const string AmountPattern = @"^\d+([.,]\d{1,2})?$";

        /// <summary>
        /// A second IApiService, separate from ManagerService, used only to read the user stored on
        /// the device.
        /// </summary>
        private readonly IApiService _localApiService;
        private ObservableCollection<Currency> _currencies = new ObservableCollection<Currency>();
        private string _claimReference;
        private string _description;
        /// <summary>
        /// Set only after currencies load successfully. A failed load leaves it false, so the next
        /// visit tries again.
        /// </summary>
        private bool _isLoaded;

        public ExpenseInquiryViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService localApiService,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            _localApiService = localApiService;
            Title = Translator.Translate("ExpenseInquiry");
            Category = CategoryType.MyRequests;

            SelectedCurrency = new ValidatableObject<Currency>();
            SelectedCurrency.AddRule(new RequiredValidationRule<Currency> { ValidationMessage = Translator.Translate("RequiredFieldMessage") });
            Amount = new ValidatableObject<string>();
            Amount.AddRule(new RequiredValidationRule<string> { ValidationMessage = Translator.Translate("RequiredFieldMessage") });
            // Example: "12", "12.5" and "12,50" match; "12.345", "-3" and ".5" do not. The zero
            // rule is a separate check with the same message.
            Amount.AddRule(new RegExValidationRule<string>(AmountPattern) { ValidationMessage = Translator.Translate("PositiveNumberMessage") });
            Amount.AddRule(new ZeroValidationRule<string> { ValidationMessage = Translator.Translate("PositiveNumberMessage") });
            // A change to either field re-evaluates Continue.
            SelectedCurrency.PropertyChanged += Field_PropertyChanged;
            Amount.PropertyChanged += Field_PropertyChanged;

            UnfocusedAmountCommand = new AsyncCommand(ExecuteUnfocusedAmountCommand);
            ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync, () => CanExecuteContinue);
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ExpenseInquiryPageVisited;

        public ObservableCollection<Currency> Currencies
        {
            get => _currencies;
            set => SetProperty(ref _currencies, value);
        }

        public ValidatableObject<Currency> SelectedCurrency { get; }

        public ValidatableObject<string> Amount { get; }

        public string ClaimReference
        {
            get => _claimReference;
            set => SetProperty(ref _claimReference, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public AsyncCommand UnfocusedAmountCommand { get; }

        public AsyncCommand ContinueCommand { get; }

        /// <summary>
        /// Both fields must already be valid and nothing may be running.
        /// </summary>
        private bool CanExecuteContinue => !IsBusy && SelectedCurrency.PeekIsValid() && Amount.PeekIsValid();

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Loaded once; coming back from the files step keeps what the user entered.
            if (!_isLoaded)
            {
                await LoadCurrenciesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The continuation runs whether the base task succeeded or failed.
        /// </summary>
        protected override Task SetIsBusy(bool busy) => base.SetIsBusy(busy).ContinueWith(task => ContinueCommand?.ChangeCanExecute());

        private async Task LoadCurrenciesAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                var currencies = await ManagerService.GetCurrencies().ConfigureAwait(false);
                // Deleted currencies are hidden, and a null response yields an empty list.
                Currencies = new ObservableCollection<Currency>((currencies ?? Enumerable.Empty<Currency>())
                    .Where(x => !x.IsDeleted)
                    .OrderBy(x => x.Name));

                // The centre's own currency is offered first; the user can pick another one.
                var centreCurrencyId = SelectedCentreLocation?.CurrencyId ?? ManagerService.User?.HomeCentre?.CurrencyId;
                // A currency is preselected only when none is chosen yet. If the id is not in the
                // list, the selection stays null.
                if (SelectedCurrency.Value == null && centreCurrencyId != null)
                {
                    SelectedCurrency.Value = Currencies.FirstOrDefault(x => x.Id == centreCurrencyId);
                }

                _isLoaded = true;
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Leaving the amount field shows its errors and, for a valid amount, writes it with two
        /// decimals.
        /// </summary>
        private Task ExecuteUnfocusedAmountCommand()
        {
            // Marks the field as touched so its errors are shown.
            Amount.IsDirty = true;
            // Commas become dots and invariant culture is used, so "12,5" parses as 12.5 whatever
            // the device culture.
            if (Amount.Validate() && decimal.TryParse(Amount.Value.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount))
            {
                // Example: "7" becomes "7.00" and "12,5" becomes "12.50".
                Amount.Value = amount.ToString("0.00", CultureInfo.InvariantCulture);
            }

            return Task.CompletedTask;
        }

        private async Task ExecuteContinueCommandAsync()
        {
            SelectedCurrency.IsDirty = true;
            Amount.IsDirty = true;
            // The non-short-circuit | runs both validations, so both fields show their errors
            // together.
            if (!SelectedCurrency.Validate() | !Amount.Validate())
            {
                return;
            }

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // The contact details sent with the inquiry are the signed-in user's, as stored
                // on the device.
                var user = await _localApiService.GetLocalUser().ConfigureAwait(false) ?? ManagerService.User;
                // Example: if Continue is tapped without leaving the amount field, the typed text,
                // such as "12,50", is passed trimmed as a string, not reformatted.
                var context = new ExpenseInquiryContext
                {
                    Amount = Amount.Value.Trim(),
                    Currency = SelectedCurrency.Value.Id,
                    ClaimReference = ClaimReference?.Trim(),
                    Description = Description?.Trim(),
                    UserInfo = user,
                };

                await NavigationService.NavigateAsync<AddFileDocumentViewModel>(new NavigationParameters
                {
                    { "ExpenseInquiryContext", context },
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private void Field_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof on the closed generic yields the plain property names, so one handler serves
            // both the Currency and the string fields.
            if (e.PropertyName == nameof(ValidatableObject<string>.Value) || e.PropertyName == nameof(ValidatableObject<string>.IsValid))
            {
                ContinueCommand?.ChangeCanExecute();
            }
        }
    }
}
