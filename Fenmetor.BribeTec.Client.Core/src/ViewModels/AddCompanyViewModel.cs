/*
 * Drives the add-company flow. On forward navigation it loads the selected centre and its default
 * operations location as home-centre choices. It tracks the visible section for telemetry and
 * opens the add-contact page when the contacts section is entered with no contacts. Confirming
 * through the dialog built in the constructor creates the account and its contact in one API call,
 * then reports success and returns to the category page. Account, Contact, HomeCenters and the
 * busy state come from the base class and are shared by these steps; SetUpAccount is called before
 * Account is placed in the request.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
using Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class AddCompanyViewModel : CompanyBaseViewModel
    {

        /// <summary>
        /// Index of the visible section: 0 reports address telemetry and any other value reports
        /// contact telemetry. Section 2 is the one that can open the add-contact page.
        /// </summary>
        private int _selectedSection;

        public AddCompanyViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IBreMetadataFactory breMetadataFactory,
            IConfiguration configuration)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService, breMetadataFactory, configuration)
        {
            Title = Translator.Translate("AddCompanyTitle");
            Category = CategoryType.Centre;

            ConfirmationDialog.Title = Translator.Translate("PleaseConfirmTitle");
            ConfirmationDialog.Description = Translator.Translate("AddCompanyConfirmationMessage");
            // The command is disabled while IsBusy is true, so a second tap during a running
            // request cannot start another.
            ConfirmationDialog.SubmitCommand = new AsyncCommand(async () => await ExecuteConfirmCommandAsync().ConfigureAwait(false),
                canExecute: () => !IsBusy);
        }

        /// <summary>
        /// For example, section 1 or 2 reports AddCompanyContactView.
        /// </summary>
        public override TelemetryEventId TelemetryEventId => _selectedSection == 0 ? TelemetryEventId.AddCompanyAddressView : TelemetryEventId.AddCompanyContactView;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.CompanyDetailView;

        public int SelectedSection
        {
            get => _selectedSection;
            set
            {
                SetProperty(ref _selectedSection, value);
                // Section 2 is not tracked as a screen event here.
                if (value != 2)
                {
                    TelemetryService.TrackScreenEvent(this);
                }
                if (value == 2 && (Contacts == null || !Contacts.Any()))
                {
                    // Runs on the thread pool without being awaited; Contact is assigned only when
                    // the add-contact page returns.
                    Task.Run(NavigateToAddContact);
                }
            }
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);

            // On back navigation, for example returning from the add-contact page, the early
            // return keeps the data already entered instead of reloading the home centres.
            if (navigationParameters.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            if (navigationParameters.TryGetValue<string>("companyName", out var companyName))
            {
                CompanyNameParameter = companyName;
            }
            try
            {
                // Two sequential lookups: the centre itself, then the location named by its
                // default ops location number.
                var center = await ManagerService.GetCentreLocationExtended(SelectedCentreLocation?.Id).ConfigureAwait(false);
                var opsCenter = await ManagerService.GetCentreLocationExtended(SelectedCentreLocation?.DefaultOpsLocationNumber).ConfigureAwait(false);

                HomeCenters = new System.Collections.ObjectModel.ObservableCollection<Location>()
                {
                    center,
                    opsCenter
                };

                // The operations location is preselected as the home centre.
                SelectedHomeCenter = opsCenter;
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
        }

        protected override async Task ExecuteConfirmCommandAsync()
        {

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // The confirmation dialog is closed before the request is sent.
                await NavigationService.PopDialog().ConfigureAwait(false);

                CancellationTokenSource = new CancellationTokenSource();
                // For example, if JobStatusPollingTimeout is 30, the request is cancelled 30
                // seconds after confirming; the cancellation surfaces as an exception caught
                // below.
                CancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(JobStatusPollingTimeout));

                SetUpAccount();

                // The contact's home location comes from the chosen centre and is null when none
                // is selected.
                Contact.HomeLocationNumber = SelectedHomeCenter?.LocationNumber;

                var request = new AccountWithContact()
                {
                    ProductVariantId = 1,
                    Account = Account,
                    Contact = Contact,
                };

                var accountId = await ManagerService.CreateAccountWithContact(request, CancellationTokenSource.Token).ConfigureAwait(false);

                // A null id counts as failure; the finally block still clears the busy state after
                // this return.
                if (accountId == null)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("CompanyCreateErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }

                // Telemetry is recorded only after the account has been created.
                TelemetryService.TrackActionEvent(new AddCompanyTelemetryAction(accountId, Account.Name));


                await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("CompanyCreatedSuccessfullyMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                // Goes back to the category page rather than back only one step.
                await NavigationService.NavigateBackToAsync<CategoryViewModel>().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Covers timeouts and API errors, and shows the same message as a null id.
                await TelemetryService.TrackError(e);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("CompanyCreateErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // Always clears the busy state so the submit command can run again.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task NavigateToAddContact()
        {
            // The contact returned by the page replaces Contact; the company name value is passed
            // when one is present.
            Contact = await NavigationService.NavigateToAddContactPageAsync(CompanyName?.Value, false).ConfigureAwait(false);
        }
    }
}
