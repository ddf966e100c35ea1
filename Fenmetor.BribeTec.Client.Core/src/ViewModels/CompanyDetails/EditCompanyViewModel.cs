/*
 * Drives the edit-company page: it loads the account and related data from navigation parameters,
 * asks for an effective date, asks about reissuing invoices when needed, and then sends the
 * update. Submit only opens a date picker. Its continue step checks the date, searches for
 * invoices and may ask the reissue question, then shows the confirmation dialog. Confirming saves
 * the date and reissue flag on the account, refreshes its timestamp and calls the update service.
 * The picker's SelectedDate and the reissue flag are set in the picker step and read by the later
 * steps, and the name and VAT numbers captured on navigation feed the final message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;


namespace Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails
{
    public class EditCompanyViewModel : CompanyBaseViewModel
    {
        /// <summary>
        /// Created once in the constructor and reused for every submit. Its SelectedDate is read by
        /// the picker step, the save step and the message builder.
        /// </summary>
        private readonly DatePickerPromptDialogViewModel _editDatePickerDialog;

        private string _accountNumber;
        private int _selectedSection;

        /// <summary>
        /// Captured in OnNavigatingToAsync before any edits and compared with the edited account in
        /// GetConfirmationMessage.
        /// </summary>
        private string _initialCompanyName;
        private IEnumerable<string> _initialVatNumber;

        /// <summary>
        /// Reset and possibly set to true in ExecuteEditPickedDateCommand. It is then stored in
        /// Account.Options and decides the first line of the success message.
        /// </summary>
        private bool _shouldReissueInvoices;

        public EditCompanyViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IBreMetadataFactory breMetadataFactory,
            IConfiguration configuration)
            : base(
                  navigationService,
                  navigationStore,
                  managerService,
                  toastMessageHelper,
                  translator,
                  telemetryService,
                  dialogService,
                  breMetadataFactory,
                  configuration)
        {
            Title = Translator.Translate("EditCompanyTitle");
            Category = CategoryType.CustomerUpdate;

            ConfirmationDialog.Title = Translator.Translate("PleaseConfirmTitle");
            ConfirmationDialog.Description = Translator.Translate("EditCompanySummaryConfirmationMessage");
            // The command cannot run while IsBusy is true. ExecuteConfirmDialogCommandAsync sets
            // IsBusy for its whole run.
            ConfirmationDialog.SubmitCommand = new AsyncCommand(async () =>
                await ExecuteConfirmDialogCommandAsync().ConfigureAwait(false),
                () => !IsBusy);

            _editDatePickerDialog = new DatePickerPromptDialogViewModel();
            _editDatePickerDialog.ContinueCommand = new AsyncCommand(ExecuteEditPickedDateCommand);
            // The default date is taken at construction, so it is already in the past when checked
            // later. For example, if it is set at 10:00 and checked at 10:05, then 10:00 <= 10:05
            // holds, and the reissue question appears whenever invoices exist.
            _editDatePickerDialog.SelectedDate = DateTime.Now;
            _editDatePickerDialog.Title = Translator.Translate("EditCompanyPickerMessage");
            _editDatePickerDialog.IsFullScreenDialog = true;
        }

        public DatePickerPromptDialogViewModel EditDatePickerDialog => _editDatePickerDialog;

        /// <summary>
        /// Section 0 maps to details and section 1 to address. Every other value, including
        /// negative ones, maps to billing address.
        /// </summary>
        public override TelemetryEventId TelemetryEventId => SelectedSection switch
        {
            0 => TelemetryEventId.CompanyDetailsViewed,
            1 => TelemetryEventId.CompanyAddressViewed,
            _ => TelemetryEventId.CompanyBillingAddressViewed
        };

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.EditCompany;

        public int SelectedSection
        {
            get { return _selectedSection; }
            set
            {
                SetProperty(ref _selectedSection, value);

                // Tracking runs on every set, even when SetProperty finds the value unchanged, and
                // reads TelemetryEventId after the new section is stored.
                TelemetryService.TrackScreenEvent(this);
            }
        }

        public string AccountNumber
        {
            get { return _accountNumber; }
            set
            {
                SetProperty(ref _accountNumber, value);
            }
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);

            // Each parameter is optional. A supplied location becomes the only entry in
            // HomeCenters and is also selected.
            if (navigationParameters.TryGetValue("location", out Location location))
            {
                HomeCenters = new ObservableCollection<Location>
                {
                    location
                };

                SelectedHomeCenter = location;
            }

            if (navigationParameters.TryGetValue("contacts", out List<Contact> contacts))
            {
                Contacts = contacts.ToObservableCollection();
            }

            if (navigationParameters.TryGetValue("country", out Country country))
            {
                SetCountryPrivate(country);
            }

            // With no Account, the account number and both initial values are null.
            AccountNumber = Account?.TitanCompanyId;

            _initialCompanyName = Account?.Name;
            _initialVatNumber = Account?.VatNumbers;
        }

        protected override async Task ExecuteSubmitCommand()
        {
            // The dialog is only displayed here. The update happens later, through the picker's
            // continue command and the confirmation dialog.
            await Task.Run(() =>
            {
                NavigationService.TryDisplayDialogWithContent<DatePickerPromptDialogViewModel>(String.Empty, Translator.Translate("EditCompanyPickerMessage"), _editDatePickerDialog);
            });
        }

        protected override void OverrideIsPricePlanEnabled()
        {
            //this property should always be enabled on the edit page
        }

        private async Task ExecuteEditPickedDateCommand()
        {
            // The accepted range runs from three months before now to six months after now,
            // inclusive. A null date or one outside that range only shows the warning and leaves
            // the picker open.
            if ((_editDatePickerDialog.SelectedDate.HasValue &&
                _editDatePickerDialog.SelectedDate.Value >= DateTime.Now.AddMonths(-3)) &&
                _editDatePickerDialog.SelectedDate.Value <= DateTime.Now.AddMonths(+6))
            {
                // The picker is closed before the invoice search, so the reissue prompt and
                // confirmation dialog are shown after it.
                await NavigationService.ClosePromptDialog().ConfigureAwait(false);

                var invoices = await ManagerService.SearchInvoices(SelectedHomeCenter?.Id, Account?.Id, null).ConfigureAwait(false);
                var invoicesIssued = invoices?.Any() ?? false;

                // The reissue question is asked only when the date is not after now and the search
                // found at least one invoice. A null search result counts as no invoices. In every
                // other case _shouldReissueInvoices is false.
                _shouldReissueInvoices = false;
                if (_editDatePickerDialog.SelectedDate.Value <= DateTime.Now && invoicesIssued)
                {
                    _shouldReissueInvoices = await DialogService.ConfirmAsync(
                        Translator.Translate("PleaseConfirmTitle"),
                        Translator.Translate("EditCompanyBackdateConfirmationMessage"),
                        Translator.Translate("Yes"),
                        Translator.Translate("No")).ConfigureAwait(false);
                }

                // The confirmation dialog is shown whatever the reissue answer was. Its submit
                // command runs ExecuteConfirmDialogCommandAsync.
                NavigationService.TryDisplayDialogWithContent<ConfirmationDialogWithDescriptionViewModel>(
                    "thl-warning",
                    Translator.Translate("PleaseConfirmTitle"),
                    ConfirmationDialog);
            }
            else
            {
                await DialogService.DisplayMessage(Translator.Translate("LblWarning"), Translator.Translate("EffectiveDateErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
        }

        private async Task ExecuteConfirmDialogCommandAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                await NavigationService.PopDialog().ConfigureAwait(false);

                SetUpAccount();
                // The invariant culture keeps the stored text the same on any device culture.
                // Using .Value relies on the date having passed the check in the picker step.
                UpdateOrAddExtendedData("EffectiveDate", _editDatePickerDialog.SelectedDate.Value.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));

                // Options is created when missing, so the reissue flag is always written,
                // replacing any earlier value.
                Account.Options = Account.Options ?? new Dictionary<string, object>();

                if (Account.Options.ContainsKey("reissueInvoices"))
                {
                    Account.Options["reissueInvoices"] = _shouldReissueInvoices;
                }
                else
                {
                    Account.Options.Add("reissueInvoices", _shouldReissueInvoices);
                }

                // A null result means GetUpdateAccountAsync has already shown the error. The page
                // then stays open with no telemetry or navigation.
                AccountDto account = await GetUpdateAccountAsync();

                if (account != null)
                {
                    TelemetryService.TrackActionEvent(new EditCompanyTelemetryAction(account.Id, account.Name));

                    string confirmationMessage = GetConfirmationMessage(account);

                    await DialogService.DisplayMessage(Translator.Translate("Success"), confirmationMessage, Translator.Translate("Ok")).ConfigureAwait(false);

                    await NavigationService.NavigateBackToAsync<CategoryViewModel>(null, false).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("EditCompanyErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task<AccountDto> GetUpdateAccountAsync()
        {

            // The account is fetched again only to copy its current TimeStamp onto the local
            // account before sending. If the fetch returns null, the timestamp is set to null.
            var accountRefreshed = await ManagerService.GetAccount(Account.Id).ConfigureAwait(false);

            Account.TimeStamp = accountRefreshed?.TimeStamp;

            AccountDto account;

            // A new source replaces the shared CancellationTokenSource on each call, and its token
            // is cancelled JobStatusPollingTimeout seconds after this line.
            CancellationTokenSource = new CancellationTokenSource();
            CancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(JobStatusPollingTimeout));

            account = await ManagerService.UpdateAccountAsync(Account.ToDto(), CancellationTokenSource.Token).ConfigureAwait(false);

            if (account is null)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("EditCompanyErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                return null;
            }

            return account;
        }

        private string GetConfirmationMessage(AccountDto account)
        {
            // The message has up to three parts. Each of the first two ends with a blank line.
            var message = string.Empty;

            if (_shouldReissueInvoices)
            {
                message += $"{Translator.Translate("ReissuedInvoices")}\n\n";
            }

            // Only calendar dates are compared. A date of today or earlier gives the changed text,
            // and a later date, such as tomorrow, gives the processed-later text.
            message += DateTime.Now.Date >= _editDatePickerDialog.SelectedDate.Value.Date
                ? $"{Translator.Translate("CompanyDetailsChanged")}\n\n"
                : $"{Translator.Translate("CompanyDetailsProcessedLater")}\n\n";

            // The note is added only when that extended-data value parses as true and either the
            // name changed or the account's last VAT number is not among the initial ones. For
            // example, initial ["A"] and current ["A","B"] gives last "B", which is not found, so
            // the note is added.
            if (bool.TryParse(account.ExtendedData.FirstOrDefault(x => x.Key == "MROResponse.VentedtoGSC")?.Value, out var isVenteval)
                && isVenteval
                && (!_initialCompanyName.Equals(Account.Name)
                    || !_initialVatNumber.Contains(Account.VatNumbers.LastOrDefault())))
            {
                message += $"{Translator.Translate("CompanyNameInProgress")}";
            }

            return message;
        }
    }
}
