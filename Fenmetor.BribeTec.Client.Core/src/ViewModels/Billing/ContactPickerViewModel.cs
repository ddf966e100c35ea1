/*
 * View model for picking a contact of a company. Navigation hands it the company, and it then
 * loads the company's account and that account's active contacts, with primary contacts first. The
 * contacts are exposed through Contacts, and IsCollectionEmpty is kept in step with them.
 * Selecting a contact leads to one of two paths, chosen by the changeContactContext parameter. One
 * saves a customer view context built from the contact, and the other records the contact in the
 * billing metadata service. Both paths then navigate back with a flag that tells which path ran.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    public class ContactPickerViewModel : BaseViewModel
    {
        private readonly IBilingMetadataService _bilingMetadataService;
        /// <summary>
        /// When true and an account is loaded, the next OnNavigatedToAsync queries the contacts
        /// again and clears the flag.
        /// </summary>
        private bool _reloadContacts = false;

        private CustomerSearchResult _company;
        private Account _account;
        private IEnumerable<ContactSearchResult> _contacts;
        private bool _changeContactContext;

        public ContactPickerViewModel(INavigationService navigationService, INavigationStore navigationStore, IApiService managerService, IBilingMetadataService bilingMetadataService, ITranslator translatorService, ITelemetryService telemetryService, IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, null, translatorService, telemetryService, dialogService)
        {
            Title = Translator.Translate("ContactDetailsPageTitle");
            Category = CategoryType.CreditCard;

            _bilingMetadataService = bilingMetadataService;

            // The handler starts the async selection and does not wait for it to finish.
            SelectContactCommand = new Command<ContactSearchResult>(contact => ExecuteSelectContactCommand(contact).ConfigureAwait(false));
        }

        public Command SelectContactCommand { get; private set; }

        public CustomerSearchResult Company
        {
            get => _company;
            set => SetProperty(ref _company, value);
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.NavigateBillingAddCard;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.NavigateBilling;

        public Account Account
        {
            get => _account;
            set => SetProperty(ref _account, value);
        }

        public IEnumerable<ContactSearchResult> Contacts
        {
            get => _contacts;
            set
            {
                // IsCollectionEmpty is derived from Contacts, so its change notification is raised
                // whenever a different list is assigned.
                if (SetProperty(ref _contacts, value))
                {
                    OnPropertyChanged(nameof(IsCollectionEmpty));
                }
            }
        }

        /// <summary>
        /// A null Contacts counts as empty, because the null-conditional Any yields null,
        /// GetValueOrDefault turns it into false, and the negation gives true.
        /// </summary>
        public bool IsCollectionEmpty => !(Contacts?.Any()).GetValueOrDefault();

        /// <summary>
        /// Completes with true once the account and its contacts are loaded, and with false when no
        /// company or no account is found.
        /// </summary>
        public Task Initialized { get; private set; }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);

            if (navigationParameters.TryGetValue("selectedAccount", out CustomerSearchResult account))
            {
                Company = account;
                // Initialized is only replaced when a selectedAccount parameter arrives.
                Initialized = InitializeAsync(Company);
            }

            if (navigationParameters.TryGetValue("changeContactContext", out bool changeContactContext))
            {
                // Without this parameter the field stays false, and selection goes down the
                // billing metadata path.
                _changeContactContext = changeContactContext;
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            if (_reloadContacts && Account is not null)
            {
                Contacts = await GetContacts(Account.Id, Account.HomeLocationNumber).ConfigureAwait(false);
                _reloadContacts = false;
            }
        }

        private Task InitializeAsync(CustomerSearchResult company)
        {
            // The continuation below is an async lambda, so the task returned by ContinueWith
            // finishes before the contacts load. The completion source is what signals the real
            // end of the load.
            var taskCompletionSource = new TaskCompletionSource<bool>();
            if (company is not null)
            {
                // The busy indicator stays on until the account and contacts have been handled
                // inside the continuation.
                SetIsBusy(true);
                ManagerService.GetAccount(company.AccountId).ContinueWith(async task =>
                {
                    Account = task.Result;
                    if (Account is not null)
                    {
                        var contacts = await GetContacts(Account.Id, Account.HomeLocationNumber).ConfigureAwait(false);
                        Contacts = contacts;
                        taskCompletionSource.SetResult(true);
                    }
                    else
                    {
                        taskCompletionSource.SetResult(false);
                    }

                    SetIsBusy(false);
                });
            }
            else
            {
                // A null company completes at once with false and never turns the busy indicator
                // on.
                taskCompletionSource.SetResult(false);
            }

            return taskCompletionSource.Task;
        }

        private async Task<IEnumerable<ContactSearchResult>> GetContacts(string accountId, string homeLocationNumber)
        {
            try
            {
                var contactSearchParams = new CustomerSearchParams();
                // Matches only active contacts belonging to this account and its home location.
                contactSearchParams.Filter = new AndRule(
                    new CustomerTypeRule("Contact"),
                    new AccountIdRule(accountId),
                    new AccountHomeLocationRule(homeLocationNumber),
                    new ContactIsActiveRule(true));

                // The search sorts by last name and then first name.
                contactSearchParams.OrderBy = new List<OrderItem> { new OrderItem { Field = Field.LastName }, new OrderItem { Field = Field.FirstName } };


                var contacts = await ManagerService.SearchCustomers(string.Empty, contactSearchParams).ConfigureAwait(false);

                // OrderByDescending is a stable sort, so primary contacts move to the front while
                // the name order is kept within each group. The sequence is evaluated lazily.
                return contacts?
                            .Cast<ContactSearchResult>()
                            .OrderByDescending(x => x.IsPrimaryContact);
            }
            catch (Exception ex)
            {
                // Errors are sent to telemetry and yield null, which IsCollectionEmpty reports as
                // empty.
                Telemetry.TrackError(ex);
                return null;
            }
        }

        private async Task ExecuteSelectContactCommand(ContactSearchResult contact)
        {
            if (_changeContactContext)
            {
                // The account fields are copied from the contact so that the saved context carries
                // both the account and the contact.
                var contactAccount = new AccountSearchResult()
                {
                    AccountEmails = contact.AccountEmails,
                    AccountId = contact.AccountId,
                    AccountHomeLocationNumber = contact.AccountHomeLocationNumber,
                    AccountIsBlocked = contact.AccountIsBlocked,
                    AccountName = contact.AccountName
                };

                var context = new AccountContext(contactAccount, contact);

                await NavigationService.SaveViewContext(context, ContextType.Customer).ConfigureAwait(false);

                // This path passes false and the metadata path passes true, so the previous page
                // can tell which one ran.
                var parameters = new NavigationParameters { { "contactPicker.SelectedContact", false } };
                await NavigationService.NavigateBackAsync(parameters, true).ConfigureAwait(false);
            }
            else
            {
                var parameters = new NavigationParameters { { "contactPicker.SelectedContact", true } };

                // The name is formatted as "LastName, FirstName". The email is the first listed
                // one, or the default value when the contact has none.
                _bilingMetadataService.UpdateMetadataWithContact($"{contact.ContactLastName}, {contact.ContactFirstName}", contact.ContactEmails.FirstOrDefault(), contact.ContactId);
                await NavigationService.NavigateBackAsync(parameters, true).ConfigureAwait(false);
            }

        }
    }
}
