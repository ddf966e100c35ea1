/*
 * Drives the add-contact screen. Arriving on the page loads the cached context, lookup lists,
 * business rules and country states while the busy flag is set. Submitting validates the form and
 * opens a confirmation dialog, which is built once. Confirming either hands the contact built from
 * the form back to a waiting caller page, when a company name parameter is present, or adds it to
 * the account through the manager service. It then stores the new contact and its account as the
 * customer context before navigating back. While the page is shown, network-reconnection messages
 * re-run the phone field checks.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact.BreMetadata;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class AddContactViewModel : ContactBaseViewModel<BreContactBaseMetadata>
    {
        /// <summary>
        /// Reused for every submit; its submit command runs ExecuteConfirmCommandAsync and is
        /// enabled only while CanExecuteContinue is true.
        /// </summary>
        private readonly ConfirmationDialogWithDescriptionViewModel _confirmationDialog;

        private int _selectedIndex;
        private CustomerSearchResult _account;

        public AddContactViewModel(
            IBaseServiceProvider baseServiceProvider,
            IConfiguration configuration,
            IBreMetadataFactory breMetadataFactory)
            : base(baseServiceProvider, configuration, breMetadataFactory)
        {
            // The description is translated once, at construction, and is not refreshed
            // afterwards.
            _confirmationDialog = new ConfirmationDialogWithDescriptionViewModel(NavigationService, TelemetryEventId.AddContactConfirmation)
            {
                Description = Translator.Translate("AddContactConfirmationMessage"),
                SubmitCommand = new AsyncCommand(ExecuteConfirmCommandAsync, () => CanExecuteContinue),
            };
        }

        public ConfirmationDialogWithDescriptionViewModel ConfirmationDialog => _confirmationDialog;

        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }

            set
            {
                SetProperty(ref _selectedIndex, value);
            }
        }

        public CustomerSearchResult Account
        {
            get
            {
                return _account;
            }

            set
            {
                SetProperty(ref _account, value);
            }
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.AddContact;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.AddContactIntent;

        /// <summary>
        /// Removes the subscription added in OnNavigatingToAsync, so reconnection messages stop
        /// triggering phone commands once this page is left.
        /// </summary>
        public override Task OnNavigatedFromAsync(INavigationParameters navigationParameters)
        {
            MessagingCenter.Unsubscribe<Manager, bool>(this, "NetworkConnectionEnabled");
            return Task.CompletedTask;
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);

            // Only a true payload re-runs the phone checks, primary first, then secondary, awaited
            // one after the other.
            MessagingCenter.Subscribe<Manager, bool>(this, "NetworkConnectionEnabled", async (sender, args) =>
            {
                if (args.Equals(true))
                {
                    await UnfocusedPrimaryPhoneCommand.ExecuteAsync().ConfigureAwait(false);
                    await UnfocusedSecondaryPhoneCommand.ExecuteAsync().ConfigureAwait(false);
                }
            });

            // Runs before the try block, so a failure here is neither tracked by telemetry nor
            // covered by the busy flag.
            Context = await GetCachedContext(Fenmetor.BribeTec.Common.Data.CategoryType.ContactCreation).ConfigureAwait(false);

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // The three lookup loads run concurrently, and the rules and states load only
                // after all three finish. If any load throws, the steps after it are skipped, the
                // error is tracked and busy is cleared in finally.
                await Task.WhenAll(
                    InitializeSalutationAsync(),
                    InitializeLanguagesAsync(),
                    InitializeJobRolesAsync())
                    .ConfigureAwait(false);
                // When no rules are returned, this navigates back to the category page, but
                // InitializeCountryStates on the next line still runs.
                await GetContactBusinessRules().ConfigureAwait(false);
                await InitializeCountryStates().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                await TelemetryService.TrackError(e);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Validate is evaluated first, so it runs even while busy. The returned task completes at
        /// once, and the actual work happens later when the dialog's submit command fires.
        /// </summary>
        protected override Task ExecuteSubmitCommand()
        {
            if (Validate() && !IsBusy)
            {
                NavigationService.TryDisplayDialogWithContent<ConfirmationDialogWithDescriptionViewModel>(
                    "thl-warning",
                    Translator.Translate("AddContactPageTitle"),
                    _confirmationDialog);
            }

            return Task.CompletedTask;
        }

        private async Task ExecuteConfirmCommandAsync()
        {
            try
            {
                // The dialog is popped before any work, so later messages appear over the form.
                // SetCancellation runs before the create call, which reads
                // _cancellationTokenSource.Token.
                await NavigationService.PopDialog().ConfigureAwait(false);
                SetCancellation();
                await SetIsBusy(true).ConfigureAwait(false);

                // With a company name parameter, nothing is sent to the server. The form contact,
                // plus the current HomeLocationNumber (null if Contact is null), becomes the
                // result of the caller's awaited task. TrySetResult does not throw if that task
                // has already completed.
                if (!string.IsNullOrEmpty(_companyNameParameter))
                {
                    var contact = UpdateContactData(new Contact(), true);
                    contact.HomeLocationNumber = Contact?.HomeLocationNumber;

                    _callerPageAwaitTaskCompletionSource.TrySetResult(contact);
                    await NavigationService.NavigateBackAsync().ConfigureAwait(false);
                }
                else
                {
                    // A null or empty id from the service counts as failure: an error is shown and
                    // tracked, and the early return still reaches the finally block.
                    var correlationId = await CreateAccountAndContact(_cancellationTokenSource.Token).ConfigureAwait(false);

                    if (string.IsNullOrEmpty(correlationId))
                    {
                        await DialogService.DisplayMessage(
                                    Translator.Translate("ErrorLabel"),
                                    Translator.Translate("CompanyContactCreationErrorMessage"),
                                    Translator.Translate("Ok"))
                                .ConfigureAwait(false);
                        await TelemetryService.TrackError(new Exception(Client.Resources.AppResources.CompanyContactCreationErrorMessage));
                        return;
                    }

                    // Telemetry is sent only after a successful create and carries the name, email
                    // and returned id.
                    TelemetryService.TrackActionEvent(new AddContactTelemetryAction(FirstName?.Value, LastName?.Value, Email?.Value, correlationId));

                    await DialogService.DisplayMessage(
                            Translator.Translate("Success"),
                            Translator.Translate("CompanyContactCreationSuccessMessage"),
                            Translator.Translate("Ok"))
                        .ConfigureAwait(false);

                    // SelectAccountAndContact shows and tracks its own errors, so navigation
                    // continues even if selection fails.
                    await SelectAccountAndContact(correlationId).ConfigureAwait(false);

                    try
                    {
                        // If navigating before the customer picker throws, the catch falls back to
                        // a plain back navigation that reports contactCreated = true.
                        await NavigationService.NavigateBefore<CustomerPickerViewModel>().ConfigureAwait(false);
                    }
                    catch
                    {
                        var parameters = new NavigationParameters() { { "contactCreated", true } };
                        await NavigationService.NavigateBackAsync(parameters).ConfigureAwait(false);
                    }
                }
            }
            catch (TaskCanceledException timeoutEx)
            {
                // The timeout message is shown only if this page is still the current view model,
                // while the error is always tracked.
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(
                            Translator.Translate("Timeout"),
                            Translator.Translate("CompanyContactCreationTimeoutMessage"),
                            Translator.Translate("Ok"))
                        .ConfigureAwait(false);
                }

                await TelemetryService.TrackError(timeoutEx);
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(
                        Translator.Translate("ErrorLabel"),
                        Translator.Translate("CompanyContactCreationErrorMessage"),
                        Translator.Translate("Ok"))
                    .ConfigureAwait(false);
                await TelemetryService.TrackError(ex);
            }
            finally
            {
                // Clears busy on every path, including the early return after a failed create.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// No account is created here: the form contact, with the current HomeLocationNumber, is
        /// added to the account identified by Contact.AccountId. The returned string is used both
        /// as the telemetry correlation id and as the id of the new contact.
        /// </summary>
        private async Task<string> CreateAccountAndContact(CancellationToken cancellationToken)
        {
            var contact = UpdateContactData(new Contact(), true);
            contact.HomeLocationNumber = Contact.HomeLocationNumber;

            return await ManagerService.AddContactToExistingAccount(Contact.AccountId, contact, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The same id is used to fetch the contact and its accounts, and the first account is
        /// taken. Both must be non-null before the customer context is saved; otherwise a selection
        /// error is shown. Exceptions are caught here, so the caller goes on to navigation.
        /// </summary>
        private async Task SelectAccountAndContact(string id)
        {
            try
            {
                var createdContact = await ManagerService.GetContact(id).ConfigureAwait(false);
                var account = (await ManagerService.GetAccountsForContact(id)).FirstOrDefault();

                if (account != null && createdContact != null)
                {
                    AccountContext context = new AccountContext(account, createdContact);

                    await NavigationService.SaveViewContext(context, ContextType.Customer).ConfigureAwait(false);
                }
                else
                {
                    await DialogService.DisplayMessage(
                            Translator.Translate("ErrorLabel"),
                            Translator.Translate("CompanyContactSelectionErrorMessage"),
                            Translator.Translate("Ok"))
                        .ConfigureAwait(false);
                    await TelemetryService.TrackError(new Exception(Client.Resources.AppResources.CompanyContactSelectionErrorMessage));
                }
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(
                        Translator.Translate("ErrorLabel"),
                        Translator.Translate("CompanyContactSelectionErrorMessage"),
                        Translator.Translate("Ok"))
                    .ConfigureAwait(false);
                await TelemetryService.TrackError(ex);
            }
        }

        /// <summary>
        /// Rules are requested for the current Contact and the selected centre's location number,
        /// which is null when no centre is selected.
        /// </summary>
        private async Task GetContactBusinessRules()
        {
            var breTemplateDto = await ManagerService.GetContactBusinessRules(Contact, SelectedCentreLocation?.LocationNumber).ConfigureAwait(false);

            // A null template shows a message, returns to the category page and clears busy. The
            // caller's finally block clears busy again.
            if (breTemplateDto == null)
            {
                await DialogService.DisplayMessage(
                        Translator.Translate("ErrorLabel"),
                        Translator.Translate("NoBusinessRulesMessage"),
                        Translator.Translate("Ok"))
                    .ConfigureAwait(false);
                await NavigationService.NavigateBackToAsync<CategoryViewModel>().ConfigureAwait(false);
                await SetIsBusy(false).ConfigureAwait(false);

                return;
            }

            // The factory turns the template into contact metadata, and InitializeAsync sets up
            // the form from it.
            var breAmendAgreementMetadata = _breMetadataFactory.CreateMetadata<BreContactBaseMetadata>(breTemplateDto);

            await InitializeAsync(breAmendAgreementMetadata).ConfigureAwait(false);
        }
    }
}
