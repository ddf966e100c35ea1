/*
 * Shows one contact's details, taking a contact search result from navigation and loading the full
 * contact, its country and its preferred language in the background. OnNavigatingToAsync stores
 * the parameter as Company and starts InitializeAsync, whose completion is exposed through
 * Initialized. InitializeAsync requests languages and the contact together, then resolves the
 * country flag image through GetCountry. The three commands navigate to the selected account's
 * details, to the edit page with the loaded contact, or back.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class ContactDetailsViewModel : BaseViewModel
    {
        private CustomerSearchResult _company;
        private ContactSearchResult _contactSearchResult;
        private Contact _contact;
        private LanguageDto _preferredLanguage;
        private DateTime _lastLoginDate;
        private Country _country;
        public ContactDetailsViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translatorService,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            Title = Translator.Translate("ContactDetailsPageTitle");
            Category = CategoryType.Customer;
            // Each lambda starts the async method and returns at once; the command does not wait
            // for the navigation to finish.
            OpenCompanyDetailsCommand = new Command(() => ExecuteOpenCompanyDetailsCommand().ConfigureAwait(false));
            CloseCommand = new Command(() => ExecuteCloseCommand().ConfigureAwait(false));
            EditContactCommand = new AsyncCommand(ExecuteEditContactCommand);
        }

        public Command OpenCompanyDetailsCommand { get; private set; }
        public Command CloseCommand { get; private set; }
        public AsyncCommand EditContactCommand { get; private set; }
        /// <summary>
        /// Completes with true once the contact is loaded and false when no contact was given, and
        /// faults if fetching the contact fails. It stays null when navigation carried no "contact"
        /// parameter.
        /// </summary>
        public Task Initialized { get; private set; }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            // Without a "contact" parameter, Company and the loaded fields keep their previous
            // values. The assignment to Company works because ContactSearchResult is a
            // CustomerSearchResult.
            if (navigationParameters.TryGetValue("contact", out _contactSearchResult))
            {
                Company = _contactSearchResult;
                Initialized = InitializeAsync(_contactSearchResult);
            }
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ContactDetailsScreenOpen;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ContactScreenOpen;

        public CustomerSearchResult Company
        {
            get => _company;
            set => SetProperty(ref _company, value);
        }

        public Contact Contact
        {
            get => _contact;
            set => SetProperty(ref _contact, value);
        }

        public LanguageDto PreferredLanguage
        {
            get => _preferredLanguage;
            set => SetProperty(ref _preferredLanguage, value);
        }

        public DateTime LastLoginDate
        {
            get => _lastLoginDate;
            set => SetProperty(ref _lastLoginDate, value);
        }

        public Country Country
        {
            get => _country;
            set => SetProperty(ref _country, value);
        }

        private Task InitializeAsync(ContactSearchResult contact)
        {
            // This is the time the page was initialised, not a value read from the contact.
            LastLoginDate = DateTime.Now;
            // The continuation body is async, so the task from ContinueWith finishes before that
            // body does. The completion source is finished by hand at the end of the body, so
            // awaiting Initialized waits for all the loading.
            var taskCompletionSource = new TaskCompletionSource<bool>();
            if(contact != null)
            {
                SetIsBusy(true);
                // Languages are requested before the contact so both calls run in parallel; the
                // result is awaited only if a contact comes back.
                var getLanguages = ManagerService.GetLanguages().ConfigureAwait(false);
                ManagerService
                    .GetContact(_contactSearchResult.ContactId)
                    .ContinueWith(async task =>
                    {
                        try
                        {
                            // The aggregate exception is passed on unchanged; the finally block
                            // below still clears the busy flag after this early return.
                            if (task.Exception != null)
                            {
                                taskCompletionSource.SetException(task.Exception);
                                return;
                            }
                            Contact = task.Result;
                            // Runs even when Contact is null, since GetCountry turns any failure
                            // into a null country.
                            Country = await GetCountry(Contact);
                            if (Contact != null)
                            {
                                var languages = await getLanguages;
                                if(languages != null)
                                {
                                    PreferredLanguage = languages.FirstOrDefault(x => x.Id == Contact.PreferredLanguageId);
                                }
                            }
                            taskCompletionSource.SetResult(true);
                        }
                        catch (Exception ex)
                        {
                            // TrySetException is used because the source may already be completed,
                            // and a second completion would throw.
                            taskCompletionSource.TrySetException(ex);
                        }
                        finally
                        {
                            SetIsBusy(false);
                        }
                    });
            }
            else
            {
                taskCompletionSource.SetResult(false);
            }

            return taskCompletionSource.Task;
        }

        private async Task ExecuteOpenCompanyDetailsCommand()
        {
            // The target page gets the context's selected account, not this page's Company.
            var companyDetails = new AccountSearchResult(Context.SelectedAccount);
            var parameters = new NavigationParameters
            {
                { "company", companyDetails }
            };
            await NavigationService.NavigateAsync<CustomerDetailsViewModel>(parameters, true).ConfigureAwait(false);
        }

        private async Task ExecuteEditContactCommand()
        {
            // A blocked account gets a message and no navigation, and the busy flag is never set.
            if (Context?.SelectedAccount?.IsBlocked == true)
            {
                await ShowAccountIsBlockedMessage(SelectedCentreLocation).ConfigureAwait(false);
                return;
            }

            await SetIsBusy(true).ConfigureAwait(false);
            if (Contact != null)
            {
                // These writes change the same Contact instance this page shows, so the edit page
                // receives it already tied to Company's account and home location.
                Contact.AccountId = Company.AccountId;
                Contact.HomeLocationNumber = Company.AccountHomeLocationNumber;
                var parameters = new NavigationParameters
                {
                    { "contact", Contact },
                    { "editContact", true },
                    { "companyName", Company.AccountName }
                };

                await NavigationService.NavigateAsync<EditContactViewModel>(parameters).ConfigureAwait(false);
            }
            // Runs even when Contact is null, so busy is always cleared after a non-blocked
            // attempt.
            await SetIsBusy(false).ConfigureAwait(false);
        }

        private async Task ExecuteCloseCommand()
        {
            await NavigationService.NavigateBackAsync().ConfigureAwait(false);
        }

        private async Task<Country> GetCountry(Contact contact)
        {
            try
            {
                var countries = await ManagerService.GetCountries().ConfigureAwait(false);
                // Matches the address's country code against the three-letter ISO code; no match
                // gives null.
                var country = countries.FirstOrDefault(c => c.CountryIsoCode3 == contact?.Address?.CountryIsoCode);

                // On iOS flag images are looked up in a "Countries/" folder; other platforms use
                // the bare file name. For example, CountryIsoCode2 "fr" gives "Countries/FR.png"
                // on iOS and "FR.png" elsewhere.
                string resourceSuffix = Device.RuntimePlatform.Equals("iOS") ?
                    "Countries/" : string.Empty;

                country.ImageName = $"{resourceSuffix}{country.CountryIsoCode2.ToUpperInvariant()}.png";

                // The two-letter code DO is special-cased: "DO.png" becomes "DOM.png", keeping any
                // iOS prefix.
                if(country.ImageName.EndsWith("DO.png", StringComparison.OrdinalIgnoreCase))
                {
                    country.ImageName = country.ImageName.Replace("DO.png", "DOM.png");
                }
                return country;
            }
            catch (Exception)
            {
                // Reached when the country list can't be fetched or no country matched, since
                // reading ImageName on a null country throws.
                return null;
            }
        }
    }
}
