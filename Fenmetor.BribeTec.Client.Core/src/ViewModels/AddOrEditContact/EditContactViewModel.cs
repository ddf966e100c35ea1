/*
 * Drives the screen for editing an existing contact. On navigation it loads the salutation,
 * language and job-role lists and the contact's latest timestamp and payment cards in parallel,
 * then fetches business rules for the contact and selected location, and builds the rule-bound
 * properties from them before loading country states. Submitting copies the edited values into
 * Contact, guards email changes for contacts that log in or are linked to several accounts, sends
 * the update, reports the result and navigates back. The email captured at initialization is the
 * shared state that links loading to submitting.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact.BreMetadata;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact
{
    public class EditContactViewModel : ContactBaseViewModel<BreContactBaseMetadata>
    {
        /// <summary>
        /// Set from Email.Value in InitializeAsync and compared at submit to detect an email
        /// change; it stays null if no rule template came back, because InitializeAsync is then
        /// skipped.
        /// </summary>
        private string _initialEmailAddress;

        public EditContactViewModel(IBaseServiceProvider baseServiceProvider, IConfiguration configuration, IBreMetadataFactory breMetadataFactory)
            : base(baseServiceProvider, configuration, breMetadataFactory)
        {
        }

        /// <summary>
        /// Only the root event identifies this screen in telemetry; no separate event id is
        /// reported.
        /// </summary>
        public override TelemetryEventId TelemetryEventId
        {
            get { return TelemetryEventId.None; }
        }

        public override TelemetryRootEventId TelemetryRootEventId
        {
            get { return TelemetryRootEventId.EditContact; }
        }

        #region Public Properties

        private BreBoolProperty _hasLogin;
        public BreBoolProperty HasLogin
        {
            get
            {
                return _hasLogin;
            }
            set
            {
                SetProperty(ref _hasLogin, value);
            }
        }

        private BreBoolProperty _isLinkedToMultipleAccounts;
        public BreBoolProperty IsLinkedToMultipleAccounts
        {
            get
            {
                return _isLinkedToMultipleAccounts;
            }
            set
            {
                SetProperty(ref _isLinkedToMultipleAccounts, value);
            }
        }

        /// <summary>
        /// True when any role blocks inactivation: primary, invoice or accounts-payable contact, or
        /// owner of a primary payment card. A rule property that is still null counts as false.
        /// CheckAndShowErrorMessage refuses inactivation when this is true.
        /// </summary>
        public bool CanChangeToInactiveContact
        {
            get
            {
                return IsPrimaryContact?.CurrentValue == true ||
                       IsInvoiceContact?.CurrentValue == true ||
                       IsAccountPayableContact?.CurrentValue == true ||
                       HasContactPrimaryCard;
            }
        }

        /// <summary>
        /// False when Contact or its PaymentCards is null; the cards come from the server in
        /// UpdateContactAsync.
        /// </summary>
        public bool HasContactPrimaryCard
        {
            get
            {
                return Contact?.PaymentCards?.Any(x => x.IsPrimaryCard) ?? false;
            }
        }

        #endregion Public Properties

        #region Base Methods

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            // Any failure is only sent to telemetry; the finally block clears the busy state even
            // when the rules step bailed out early.
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // Task.WhenAll rethrows the first failure, so if any lookup or the contact refresh
                // fails, rules and country states are not loaded.
                await Task.WhenAll(
                    InitializeSalutationAsync(),
                    InitializeLanguagesAsync(),
                    InitializeJobRolesAsync(),
                    UpdateContactAsync(Contact.Id)
                ).ConfigureAwait(false);

                // Runs after the refresh so the rules request sees the updated timestamp and
                // payment cards on Contact.
                await GetContactBusinessRules().ConfigureAwait(false);

                await InitializeCountryStates().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                await TelemetryService.TrackError(exception);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        protected override async Task ExecuteSubmitCommand()
        {
            try
            {
                // Must run before the update call, which reads _cancellationTokenSource.Token.
                SetCancellation();

                await SetIsBusy(true).ConfigureAwait(false);

                UpdateContactData(Contact, false);

                // True means the user refused or was blocked from an email change; the early
                // return still passes through finally and clears busy.
                var hasContactErrors = await CheckAndShowAdditonalContactMessage().ConfigureAwait(false);

                if (hasContactErrors)
                {
                    return;
                }

                // A false response counts as a failure just like an exception: both show the same
                // error dialog and are tracked.
                var response = await ManagerService.UpdateContactToExistingAccount(Contact, _cancellationTokenSource.Token).ConfigureAwait(false);

                if (!response)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("CompanyContactEditErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    await TelemetryService.TrackError(new Exception(AppResources.CompanyContactEditErrorMessage));
                    return;
                }

                // Success is tracked with the contact's name, email and account id before the
                // confirmation dialog.
                TelemetryService.TrackActionEvent(new EditContactTelemetryAction(Contact.FirstName, Contact.LastName, Contact.Email, Contact.AccountId));

                await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("CompanyContactEditSuccessMessage"), Translator.Translate("Ok")).ConfigureAwait(false);

                await NavigationService.NavigateBackToAsync<CategoryViewModel>(null, false).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("CompanyContactEditErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                await TelemetryService.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
        #endregion

        #region Private/Protected methods

        /// <summary>
        /// With a null template the user is told no rules exist and InitializeAsync is skipped, so
        /// HasLogin, IsLinkedToMultipleAccounts and the initial email stay unset.
        /// </summary>
        protected async Task GetContactBusinessRules()
        {
            var ruleTemplate = await ManagerService.GetContactBusinessRules(Contact, SelectedCentreLocation?.LocationNumber).ConfigureAwait(false);
            if (ruleTemplate == null)
            {
                await DialogService.DisplayMessage(
                    Translator.Translate("ErrorLabel"),
                    Translator.Translate("NoBusinessRulesMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);
                await SetIsBusy(false).ConfigureAwait(false);

                return;
            }

            var breAmendAgreementMetadata = _breMetadataFactory.CreateMetadata<BreContactBaseMetadata>(ruleTemplate);

            await InitializeAsync(breAmendAgreementMetadata).ConfigureAwait(false);
        }

        /// <summary>
        /// The base call runs first so Email is populated before its value is captured as the
        /// starting email.
        /// </summary>
        protected override async Task InitializeAsync(BreContactBaseMetadata breMetadata)
        {
            await base.InitializeAsync(breMetadata).ConfigureAwait(false);

            HasLogin = breMetadata.HasLogin;
            IsLinkedToMultipleAccounts = breMetadata.IsLinkedToMultipleAccounts;
            _initialEmailAddress = Email.Value;
        }

        /// <summary>
        /// Inactivation is allowed only when no role blocks it and InvoicesIssued is explicitly
        /// false; a null InvoicesIssued is treated like true. In both refusal branches
        /// IsContactActive is set back to true after the message.
        /// </summary>
        protected override async Task CheckAndShowErrorMessage()
        {
            if (IsContactActive?.CurrentValue == true)
            {
                return;
            }

            if (CanChangeToInactiveContact)
            {
                // The message ends with the role list from BuildContactErrorMessage followed by a
                // period.
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                   $"{Translator.Translate("ContactCannotBeInactivated")} {BuildContactErrorMessage()}.",
                   Translator.Translate("Ok")).ConfigureAwait(false);
                IsContactActive.CurrentValue = true;
            }
            else if (InvoicesIssued?.CurrentValue != false)
            {

                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                Translator.Translate("ContactCannotBeMadeInactive"),
                Translator.Translate("Ok")).ConfigureAwait(false);
                IsContactActive.CurrentValue = true;
            }

        }

        /// <summary>
        /// Collects the translated name of each role the contact holds, in the fixed order primary,
        /// invoice, accounts payable.
        /// </summary>
        private string BuildContactErrorMessage()
        {
            var message = new List<string>();

            if (IsPrimaryContact?.CurrentValue == true)
            {
                message.Add(Translator.Translate("ContactPrimaryStatus"));
            }
            if (IsInvoiceContact?.CurrentValue == true)
            {
                message.Add(Translator.Translate("ContactInvoice"));
            }
            if (IsAccountPayableContact?.CurrentValue == true)
            {
                message.Add(Translator.Translate("ContactAP"));
            }

            return CreateMessage(message);
        }

        /// <summary>
        /// Example: primary and invoice roles give "primary, invoice suffix". With no roles but a
        /// primary card the card-owner text is returned, and with neither an empty string is
        /// returned.
        /// </summary>
        private string CreateMessage(List<string> message)
        {
            return message.Any() ? string.Join(", ", message.Select(x => x)) + " " +
                       Translator.Translate("ContactSuffix")
                 : HasContactPrimaryCard ? Translator.Translate("ContactDefaultPaymentCardOwner") : string.Empty;
        }

        /// <summary>
        /// An unchanged email returns false at once. For a contact linked to several accounts the
        /// change is refused outright; for a contact with a login the user must confirm. In both
        /// refusal cases the old email is restored and true is returned, while confirming returns
        /// false so the update proceeds.
        /// </summary>
        private async Task<bool> CheckAndShowAdditonalContactMessage()
        {
            if (_initialEmailAddress != Email.Value)
            {
                if (IsLinkedToMultipleAccounts?.CurrentValue == true)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                    Translator.Translate("LinkedContactMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);

                    Email.Value = _initialEmailAddress;
                    return true;
                }
                else if (HasLogin?.CurrentValue == true)
                {
                    var result = await DialogService.ConfirmAsync(
                                        Translator.Translate("LblWarning"),
                                        Translator.Translate("LoginContactMessage"),
                                        Translator.Translate("Yes"),
                                        Translator.Translate("No")).ConfigureAwait(false);

                    if (!result)
                    {
                        Email.Value = _initialEmailAddress;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only TimeStamp and PaymentCards are copied from the server copy, so other local fields
        /// of Contact keep their values.
        /// </summary>
        private async Task UpdateContactAsync(string contactId)
        {
            var remoteContactResponse = await ManagerService.GetContact(contactId).ConfigureAwait(false);

            Contact.TimeStamp = remoteContactResponse.TimeStamp;
            Contact.PaymentCards = remoteContactResponse.PaymentCards;
        }

        #endregion
    }
}
