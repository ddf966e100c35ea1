/*
 * Drives a company details screen. When it is navigated to with a "company" parameter, it loads
 * the extended account. It then fetches the customer type description, country, active contacts
 * and home location in parallel and publishes them to bound properties on the UI thread. Setters
 * raise change notifications through SetProperty, and Account and Country also refresh the derived
 * FullAddress. Commands open contact details, add-contact and edit-company screens, passing the
 * loaded data as navigation parameters. Coming back from add-contact with contactCreated set
 * reloads everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.CustomerSearch.Rules;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class CustomerDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// Index of the tab shown on the details screen, seeded from the navigated company's
        /// CompanyDetailsTabIndex.
        /// </summary>
        private int _selectedSection;
        private CustomerSearchResult _company;
        private Account _account;
        private Country _country;
        private ObservableCollection<ContactSearchResult> _contacts;
        private IEnumerable<Location> _locations;
        /// <summary>
        /// Starts as CompanyDetails and is replaced by the navigated company's root event id once a
        /// company with an AccountId arrives.
        /// </summary>
        private TelemetryRootEventId _telemetryRootEventId;

        public CustomerDetailsViewModel(INavigationService navigationService, INavigationStore navigationStore, IApiService managerService, IToastMessageHelper toastMessageHelper, ITranslator translatorService, ITelemetryService telemetryService, IDialogService dialogService) : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            Title = Translator.Translate(nameof(AppLabels.CompanyDetails));
            Category = CategoryType.Customer;
            _telemetryRootEventId = TelemetryRootEventId.CompanyDetails;

            AddContactCommand = new AsyncCommand(ExecuteAddContactCommand);
            CloseCommand = new AsyncCommand(ExecuteCloseCommand);
            EditCompanyCommand = new AsyncCommand(ExecuteEditCompanyCommand);
            // Command<T> takes a synchronous delegate, so the navigation task is started here and
            // is not awaited by the command.
            SelectContactCommand = new Command<ContactSearchResult>((contact) => ExecuteSelectContactCommand(contact).ConfigureAwait(false));
        }

        #region Properties

        /// <summary>
        /// The <see cref="Initialized" /> property.
        /// </summary>
        public Task Initialized { get; private set; }

        /// <summary>
        /// The <see cref="AddContactCommand" /> property.
        /// </summary>
        public AsyncCommand AddContactCommand { get; private set; }

        /// <summary>
        /// The <see cref="CloseCommand" /> property.
        /// </summary>
        public AsyncCommand CloseCommand { get; private set; }

        /// <summary>
        /// The <see cref="EditCompanyCommand" /> property.
        /// </summary>
        public AsyncCommand EditCompanyCommand { get; private set; }

        /// <summary>
        /// The <see cref="SelectContactCommand" /> property.
        /// </summary>
        public Command SelectContactCommand { get; private set; }

        //Shound not be used to support navigation source
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.Unset;

        /// <summary>
        /// Reads the backing field rather than a constant, so it reflects the id copied from the
        /// navigation parameter.
        /// </summary>
        public override TelemetryRootEventId TelemetryRootEventId => _telemetryRootEventId;

        public int SelectedSection
        {
            get { return _selectedSection; }
            set { SetProperty(ref _selectedSection, value); }
        }

        public CustomerSearchResult Company
        {
            get { return _company; }
            set { SetProperty(ref _company, value); }
        }

        public Account Account
        {
            get { return _account; }
            // FullAddress is computed from Account, so bindings are told to re-read it whenever a
            // different account is set.
            set { if (SetProperty(ref _account, value)) OnPropertyChanged(nameof(FullAddress)); }
        }

        public Country Country
        {
            get { return _country; }
            // Country supplies the trailing ISO code of FullAddress, so it raises the same extra
            // notification as Account.
            set { if (SetProperty(ref _country, value)) OnPropertyChanged(nameof(FullAddress)); }
        }

        public string FullAddress
        {
            get
            {
                // Builds the address in two joins, skipping null or blank parts at each stage.
                // Example: Street1 "1 Main St", Street2 null, City "Lyon", ZipCode "69001" and
                // country code "FR" give "1 Main St\nLyon\n69001, FR". With no account and no
                // country the result is an empty string.
                var fullAddress = string.Empty;
                var address = Account?.Address;

                var addressLines = new[] {address?.Street1, address?.Street2, address?.City, address?.ZipCode};

                fullAddress = string.Join("\n", addressLines.Where(x=>!string.IsNullOrWhiteSpace(x)));

                var countryLines = new[] {fullAddress, Country?.CountryIsoCode2};

                fullAddress = string.Join(", ", countryLines.Where(x=>!string.IsNullOrWhiteSpace(x)));

                return fullAddress;
            }
        }

        public ObservableCollection<ContactSearchResult> Contacts
        {
            get { return _contacts; }
            set { SetProperty(ref _contacts, value); }
        }

        public IEnumerable<Location> Locations
        {
            get { return _locations; }
            set { SetProperty(ref _locations, value); }
        }

        #endregion

        #region Inherit baseviewmodel

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatedToAsync(navigationParameters);

            // The parameter is read as an AccountSearchResult and stored in Company; if it is
            // absent, Company keeps its previous value.
            if (navigationParameters.TryGetValue("company", out AccountSearchResult company))
            {
                Company = company;

                // Loading and the telemetry switch happen only when the company carries an
                // AccountId.
                if (!string.IsNullOrEmpty(Company?.AccountId))
                {
                    _telemetryRootEventId = company.TelemetryRootEventId;
                    SelectedSection = Company.CompanyDetailsTabIndex;
                    await InitializeAsync(Company).ConfigureAwait(false);
                }
            }

            // On back navigation from the add-contact screen, a true "contactCreated" flag reloads
            // the current Company so the new contact appears.
            if (navigationParameters.NavigationMode == NavigationMode.Back
                && navigationParameters.TryGetValue("contactCreated", out bool contactCreated)
                && contactCreated)
            {
                await InitializeAsync(Company).ConfigureAwait(false);
            }
        }

        #endregion

        /// <summary>
        /// Loads customer details for currently navigated company.
        /// </summary>
        /// <returns>Task</returns>
        Task InitializeAsync(CustomerSearchResult company)
        {
            // The returned task completes with true only when the account and a non-empty customer
            // type description were loaded and publishing was queued. Every other path, including
            // a null company or an exception inside the continuation, completes it with false.
            var taskCompletionSource = new TaskCompletionSource<bool>();

            if (company != null)
            {
                try
                {
                    SetIsBusy(true);

                    //Execute remote calls asynchronously
                    ManagerService.GetAccountExtended(company.AccountId).ContinueWith(async (task) =>
                    {
                        try
                        {
                        // Reading task.Result rethrows any failure of GetAccountExtended, wrapped
                        // in an AggregateException, and the inner catch below records it.
                        var account = Account.FromDto(task.Result);
                        if (account != null)
                        {
                            // The customer type lookup uses the "CustomerTypeId" entry of
                            // ExtendedData; when that entry is missing, a null id is passed on.
                            var getProductTypeName = this.GetCustomerType(account.ExtendedData
                                ?.FirstOrDefault(x => x.Key == "CustomerTypeId")?.Value);

                            //Additional async calls
                            var getCountryTask = GetCountry(account);
                            // The three lookups catch their own exceptions and return null, so one
                            // failing call does not fault the WhenAll below.
                            var getContactsTask = GetContacts(account.Id, account.HomeLocationNumber);
                            var getLocationsTask = GetLocations(account);

                            await Task.WhenAll(getProductTypeName, getCountryTask, getContactsTask, getLocationsTask).ConfigureAwait(false);

                            //Update UI only if CustomerTypeName property is available
                            if (!string.IsNullOrEmpty(getProductTypeName?.Result))
                            {
                                // Bound properties are set on the main thread because this
                                // continuation runs on a thread-pool thread.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Country = getCountryTask.Result;
                                    Contacts = getContactsTask.Result?.ToObservableCollection();
                                    Locations = getLocationsTask.Result;
                                    Account = account;
                                    // Each loaded location is stamped with the customer type
                                    // description, after Locations has been assigned.
                                    Locations?.ToList().ForEach(x => x.ProductTypeName = getProductTypeName.Result);
                                });

                                taskCompletionSource.SetResult(true);
                            }
                            else
                            {
                                taskCompletionSource.SetResult(false);
                            }
                        }
                        else
                        {
                            taskCompletionSource.SetResult(false);
                        }
                        }
                        catch (Exception ex)
                        {
                            Telemetry.TrackError(ex);
                            // TrySetResult avoids an InvalidOperationException when the exception
                            // is thrown after a result was already set.
                            taskCompletionSource.TrySetResult(false);
                        }

                        SetIsBusy(false).ConfigureAwait(false);
                    });
                }
                catch (Exception ex)
                {
                    Telemetry.TrackError(ex);
                }
                finally
                {
                    SetIsBusy(false).ConfigureAwait(false);
                }
            }
            else
            {
                taskCompletionSource.SetResult(false);
            }

            return taskCompletionSource.Task;
        }

        async Task<IEnumerable<ContactSearchResult>> GetContacts(string accountId, string homeLocationNumber)
        {
            // Restricts the search to active contacts of this account at its home location.
            var contactSearchParams = new CustomerSearchParams
            {
                Filter = new AndRule(new CustomerTypeRule("Contact"), new AccountIdRule(accountId),
                    new AccountHomeLocationRule(homeLocationNumber), new ContactIsActiveRule(true)),
                OrderBy = new List<OrderItem>() { new OrderItem() { Field = Field.LastUsed }, new OrderItem() { Field = Field.ContactFirstName } }
            };

            try
            {
                var contacts = await ManagerService.SearchCustomers(string.Empty, contactSearchParams).ConfigureAwait(false);

                // OrderByDescending is a stable sort, so primary contacts come first and each
                // group keeps the server order.
                return contacts?.Cast<ContactSearchResult>().OrderByDescending(x => x.IsPrimaryContact);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);

                return null;
            }
        }

        async Task<IEnumerable<Location>> GetLocations(Account account)
        {
            try
            {
                var location = await ManagerService.GetCentreLocation(account.HomeLocationNumber).ConfigureAwait(false);

                // Wraps the single centre location in a list, giving an empty list when none
                // exists and null only on failure.
                return location == null ? new List<Location>() : new List<Location>() { location };
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);

                return null;
            }
        }

        async Task<Country> GetCountry(Account account)
        {
            try
            {
                var countries = await ManagerService.GetCountries().ConfigureAwait(false);

                // Matches the account's address country code against each country's three-letter
                // ISO code. When nothing matches, country is null and the next line throws, which
                // the catch turns into a null result.
                var country = countries.FirstOrDefault(c => c.CountryIsoCode3 == account?.Address?.CountryIsoCode);

                // Builds the flag image path from the upper-cased two-letter code, for example
                // "fr" becomes "Countries/FR.png".
                country.ImageName = $"Countries/{country.CountryIsoCode2.ToUpperInvariant()}.png";
                // The image path for the two-letter code DO is replaced with the file name
                // DOM.png.
                if (country.ImageName == "Countries/DO.png")
                {
                    country.ImageName = "Countries/DOM.png";
                }

                return country;
            }
            catch (Exception)
            {
                return null;
            }
        }

        async Task<string> GetCustomerType(string customerTypeId)
        {
            try
            {
                var customerTypesDto = await ManagerService.GetCustomerTypes().ConfigureAwait(false);
                // Any exception, including from a failed lookup or the conversion, makes the
                // method return null, which stops InitializeAsync from publishing data.
                return CustomerType.FromDto(customerTypesDto.FirstOrDefault(x => x.Id == customerTypeId)).Description;
            }
            catch (Exception)
            {
                return null;
            }
        }

        async Task ExecuteSelectContactCommand(ContactSearchResult contact)
        {
            // A null selection is ignored and nothing happens.
            if (contact != null)
            {

                var parameters = new NavigationParameters
                {
                    { "contact", contact }
                };

                await NavigationService.NavigateAsync<ContactDetailsViewModel>(parameters, true).ConfigureAwait(false);
            }
        }

        async Task ExecuteCloseCommand()
        {
            await NavigationService.NavigateBackAsync().ConfigureAwait(false);
        }

        async Task ExecuteAddContactCommand()
        {
            await SetIsBusy(true).ConfigureAwait(false);

            if (Company == null)
            {
                return;
            }

            // The new contact is prefilled with the company's account id and home location number
            // so it is created under this company.
            var parameters = new NavigationParameters
            {
                {"contact", new Fenmetor.BribeTec.Common.Data.Service.Contact() {AccountId = Company.AccountId, HomeLocationNumber = Company.AccountHomeLocationNumber}}
            };
            await NavigationService.NavigateAsync<AddContactViewModel>(parameters).ConfigureAwait(false);
            await SetIsBusy(false).ConfigureAwait(false);
        }

        async Task ExecuteEditCompanyCommand()
        {
            // Editing needs the data published by InitializeAsync, so the command does nothing
            // until Account and Contacts are set.
            if (Account == null || Contacts == null)
                return;

            await SetIsBusy(true).ConfigureAwait(false);
            // Maps each search result to a service Contact, keeping only the first email address.
            // The projection is lazy and runs when ToList is called below.
            var contacts = Contacts.Select(x => new Fenmetor.BribeTec.Common.Data.Service.Contact()
            {
                Id = x.ContactId,
                FirstName = x.ContactFirstName,
                LastName = x.ContactLastName,
                IsActive = x.ContactIsActive,
                IsPrimary = x.IsPrimaryContact,
                AccountId = x.AccountId,
                Email = x.ContactEmails.FirstOrDefault()
            });

            //Init empyt description for completing update if was not set on creation stage
            if (Account.Description == null)
                Account.Description = string.Empty;

            // The edit screen receives the country, the materialized contacts, the first location
            // or null, and the account itself.
            var navigationParameteres = new NavigationParameters
            {
                {"country", Country},
                {"contacts", contacts.ToList()},
                {"location", Locations?.FirstOrDefault()},
                {"account", Account}
            };

            await NavigationService.NavigateAsync<Client.Core.ViewModels.CompanyDetails.EditCompanyViewModel>(navigationParameteres).ConfigureAwait(false);
            await SetIsBusy(false).ConfigureAwait(false);
        }
    }
}
