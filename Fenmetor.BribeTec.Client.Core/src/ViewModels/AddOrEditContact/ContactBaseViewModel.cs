/*
 * Holds the shared state and behaviour behind the add and edit contact pages: per-field
 * rule-engine wrappers, the lists that feed the pickers, and the commands for phone checks, role
 * toggles and submit. Navigation parameters are read first and may start background loads of the
 * account and its contacts. A derived class then fills the pickers and calls InitializeAsync with
 * the field metadata. From then on, field and validity changes keep asking SubmitCommand to
 * re-check whether it can run. UpdateContactData copies the edited values, the service-formatted
 * phone numbers and the option flags into a contact object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Utils;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact.BreMetadata;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.TelemetryEvents;

using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact
{
    /// <summary>
    /// Base for the add and edit contact view models. T is the rule-engine metadata type whose
    /// field properties InitializeAsync wraps and exposes for binding. A derived class supplies the
    /// submit action and the telemetry ids.
    /// </summary>
    public abstract class ContactBaseViewModel<T> : Common.SubBaseViewModel where T : BreContactBaseMetadata
    {
        protected readonly IBreMetadataFactory _breMetadataFactory;
        protected readonly IConfiguration _configuration;

        /// <summary>
        /// Company name passed in through navigation. When it is not empty, InitializeAsync uses it
        /// in place of the company name that came with the metadata.
        /// </summary>
        protected string _companyNameParameter;

        /// <summary>
        /// Taken from awaitable navigation parameters so the calling page can await a contact
        /// result. OnNavigatingAway completes it with null, which has no effect if a result was
        /// already set.
        /// </summary>
        protected TaskCompletionSource<BribeTec.Common.Data.Service.Contact> _callerPageAwaitTaskCompletionSource;

        /// <summary>
        /// Replaced by SetCancellation each time it is called. The new source cancels itself after
        /// PollingTimeout seconds.
        /// </summary>
        protected CancellationTokenSource _cancellationTokenSource;

        protected bool _isPrimaryPhoneValidating;
        /// <summary>
        /// Number returned by the phone validation service for the primary phone. While it is null,
        /// UpdateContactData builds the number from the dialing code and the raw input instead.
        /// </summary>
        protected string _primaryFormattedPhoneNumber;

        protected bool _isSecondaryPhoneValidating;
        /// <summary>
        /// Same role as the primary formatted number, but for the secondary phone and its type-2000
        /// entry.
        /// </summary>
        protected string _secondaryFormattedPhoneNumber;

        /// <summary>
        /// Only these reference-value descriptions reach Titles. GetGender maps the same four
        /// strings to a gender.
        /// </summary>
        private readonly List<string> _allowedSalutations = new List<string> { "Miss", "Mr.", "Mrs.", "Ms." };
        private BribeTec.Common.Data.Service.Contact _contact;
        /// <summary>
        /// Starts true. OnNavigatingToAsync sets it to false only when the editContact parameter is
        /// present and true.
        /// </summary>
        private bool _addContact = true;
        private ObservableCollection<string> _titles;
        private ObservableCollection<JobRole> _jobRoles;
        private JobRole _selectedJobRole;
        /// <summary>
        /// Started in OnNavigatingToAsync, without being awaited, when the contact has an account
        /// id. TryWarnUserOfUpdatedContactType awaits it later. It stays null when there is no
        /// account id, and the warning is then skipped.
        /// </summary>
        private Task<IEnumerable<BribeTec.Common.Data.Service.Contact>> _initialzeExistingContactsTask;
        /// <summary>
        /// Loaded alongside the existing-contacts task. TryWarnUserOfUpdatedContactType reads its
        /// Contacts list to find who already holds a role.
        /// </summary>
        private Task<Account> _initializeAccountTask;
        private BreBoolFieldProperty _isContactActive;
        private BreBoolFieldProperty _invoicesIssued;
        private ValidatableBreProperty<BreStringFieldProperty, string> _companyName;
        private ValidatableBreProperty<BreStringFieldProperty, string> _firstName;
        private ValidatableBreProperty<BreStringFieldProperty, string> _lastName;
        private ValidatableBreProperty<BreStringFieldProperty, string> _email;
        private ValidatableBreProperty<BreStringFieldProperty, string> _company;
        private Country _primarySelectedCountry;
        private Country _secondarySelectedCountry;
        private ValidatableBreProperty<BreStringFieldProperty, string> _salutation;
        private string _selectedSalutation;
        private ValidatableBreProperty<BreStringFieldProperty, string> _dialCodePrimary;
        private ValidatableBreProperty<BreStringFieldProperty, string> _dialCodeSecondary;
        private ValidatableBreProperty<BreStringFieldProperty, string> _primaryPhoneNumber;
        private ValidatableBreProperty<BreStringFieldProperty, string> _secondaryPhoneNumber;
        private ValidatableBreProperty<BreStringFieldProperty, string> _jobRole;
        private ValidatableBreProperty<BreStringFieldProperty, string> _address1;
        private ValidatableBreProperty<BreStringFieldProperty, string> _address2;
        private ValidatableBreProperty<BreStringFieldProperty, string> _address3;
        private ValidatableBreProperty<BreStringFieldProperty, string> _city;
        private ObservableCollection<CountyStateProvince> _countyStateProvinces;
        private ValidatableBreProperty<BreStringFieldProperty, string> _countyStateProvince;
        private CountyStateProvince _selectedCountyStateProvince;
        private ValidatableBreProperty<BreStringFieldProperty, string> _countryRegion;
        private ValidatableBreProperty<BreStringFieldProperty, string> _zipCode;
        private Country _selectedCountyRegion;
        private IEnumerable<LanguageDto> _languages;
        private LanguageDto _selectedLanguage;
        private ValidatableBreProperty<BreStringFieldProperty, string> _preferredLanguage;
        private BreBoolFieldProperty _ccOnInvoices;
        private BreBoolFieldProperty _isPrimaryContact;
        private BreBoolFieldProperty _isInvoiceContact;
        private BreBoolFieldProperty _isAccountPayableContact;
        private BreBoolFieldProperty _residesInCenter;
        private BreBoolFieldProperty _canChargeToCompanyAccount;
        private ObservableCollection<Country> _countries;
        private BreBoolFieldProperty _isSecondaryContact;

        /// <summary>
        /// Builds the commands only. Field properties stay null until InitializeAsync runs, so
        /// bindings and Validate see empty fields before then. The title starts as the add title
        /// and is switched to the edit title during navigation.
        /// </summary>
        public ContactBaseViewModel(
            IBaseServiceProvider baseServiceProvider,
            IConfiguration configuration,
            IBreMetadataFactory breMetadataFactory) : base(baseServiceProvider)
        {
            Category = CategoryType.AddContacts;

            Title = Translator.Translate("AddContactPageTitle");

            _breMetadataFactory = breMetadataFactory;
            _configuration = configuration;

            // SubmitCommand can run only when CanExecuteContinue is true, which means every
            // validated field passes and the view model is not busy. Property setters,
            // ValueChanged handlers and SetIsBusy call ChangeCanExecute so the button state is
            // refreshed.
            SubmitCommand = new AsyncCommand(ExecuteSubmitCommand, () => CanExecuteContinue);
            ShowContactTypeCommand = new AsyncCommand(ExecuteShowContactTypeCommand);
            UnfocusedPrimaryPhoneCommand = new AsyncCommand(ExecuteUnfocusedPrimaryPhoneCommand);
            UnfocusedSecondaryPhoneCommand = new AsyncCommand(ExecuteUnfocusedSecondaryPhoneCommand);
            TogglePrimaryContactCommand = new AsyncCommand(ExecuteTogglePrimaryContactCommand);
            ToggleSecondaryCommand = new AsyncCommand(ExecuteToggleSecondaryContactCommand);
            // These simple toggles flip CurrentValue. A null value counts as false, so the first
            // toggle sets it to true. Unlike the role toggles below, they show no warning.
            ToggleCcOnInvoicesCommand = new Command(() => CcOnInvoices.CurrentValue = !(CcOnInvoices?.CurrentValue ?? default));
            ToggleInvoiceContactCommand = new AsyncCommand(ExecuteToggleInvoicesContactCommand);
            ToggleAccountPayableCommand = new AsyncCommand(ExecuteToggleAccountPayableContactCommand);
            ToggleResidesInCenterCommand = new Command(() => ResidesInCenter.CurrentValue = !(ResidesInCenter?.CurrentValue ?? default));
            ToggleCanChargeToCompanyAccountCommand = new Command(() => CanChargeToCompanyAccount.CurrentValue = !(CanChargeToCompanyAccount?.CurrentValue ?? default));
            ToggleIsContactActiveCommand = new Command(() => IsContactActive.CurrentValue = !(IsContactActive?.CurrentValue ?? default));
        }

        public AsyncCommand UnfocusedPrimaryPhoneCommand { get; set; }
        public AsyncCommand UnfocusedSecondaryPhoneCommand { get; set; }
        public Command ToggleIsContactActiveCommand { get; }
        public Command ToggleCanChargeToCompanyAccountCommand { get; }
        public Command ToggleResidesInCenterCommand { get; }

        public AsyncCommand ToggleAccountPayableCommand { get; }

        public AsyncCommand ToggleInvoiceContactCommand { get; }
        public AsyncCommand ToggleSecondaryCommand { get; }

        public Command ToggleCcOnInvoicesCommand { get; }
        public AsyncCommand TogglePrimaryContactCommand { get; }

        public AsyncCommand ShowContactTypeCommand { get; }
        public AsyncCommand SubmitCommand { get; }

        /// <summary>
        /// The label switches to the required wording when the zip code rules say it is required.
        /// SetZipCodeValidations raises PropertyChanged for this name after it changes that flag. A
        /// null ZipCode gives the plain label.
        /// </summary>
        public string ZipCodeDisplayName => ZipCode?.Rules.IsRequired ?? false ?
            Translator.Translate("ZipCodeRequired")
            : Translator.Translate("ZipCode");

        /// <summary>
        /// Works like ZipCodeDisplayName, keyed on the county/state rules.
        /// SetCountyStateProvinceValidations refreshes it.
        /// </summary>
        public string CountyStateProvinceDisplayName => CountyStateProvince?.Rules.IsRequired ?? false ?
                Translator.Translate("CountyStatePlaceholderRequired")
                : Translator.Translate("CountyStatePlaceholder");

        //inputs
        public BribeTec.Common.Data.Service.Contact Contact
        {
            get => _contact;
            set => SetProperty(ref _contact, value);
        }

        public ObservableCollection<JobRole> JobRoles
        {
            get => _jobRoles;
            set => SetProperty(ref _jobRoles, value);
        }

        public JobRole SelectedJobRole
        {
            get => _selectedJobRole;
            set => SetProperty(ref _selectedJobRole, value);
        }

        /// <summary>
        /// Unlike the other validatable fields, this setter does not subscribe to IsValidChanged,
        /// and Validate does not check JobRole. Submit is refreshed only through the ValueChanged
        /// handler that InitializeAsync attaches.
        /// </summary>
        public ValidatableBreProperty<BreStringFieldProperty, string> JobRole
        {
            get => _jobRole;
            set => SetProperty(ref _jobRole, value);
        }

        public bool AddContact
        {
            get => _addContact;
            set => SetProperty(ref _addContact, value);
        }

        public bool IsPrimaryPhoneValidating
        {
            get => _isPrimaryPhoneValidating;
            set => SetProperty(ref _isPrimaryPhoneValidating, value);
        }

        public bool IsSecondaryPhoneValidating
        {
            get => _isSecondaryPhoneValidating;
            set => SetProperty(ref _isSecondaryPhoneValidating, value);
        }

        public ObservableCollection<Country> Countries
        {
            get => _countries;
            set => SetProperty(ref _countries, value);
        }

        public BreBoolFieldProperty IsContactActive
        {
            get => _isContactActive;
            set => SetProperty(ref _isContactActive, value);
        }

        public BreBoolFieldProperty InvoicesIssued
        {
            get => _invoicesIssued;
            set => SetProperty(ref _invoicesIssued, value);
        }

        /// <summary>
        /// The setter unsubscribes from the old wrapper before the swap and subscribes to the new
        /// one after it. Without this, a replaced wrapper would keep refreshing SubmitCommand, and
        /// the new one would never refresh it. The other validatable setters in this class follow
        /// the same pattern, except JobRole's.
        /// </summary>
        public ValidatableBreProperty<BreStringFieldProperty, string> CompanyName
        {
            get => _companyName;
            set
            {
                if (CompanyName != null)
                {
                    CompanyName.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                // ChangeCanExecute is called only when SetProperty reports a real change. The
                // null-conditional covers calls made before the constructor has created
                // SubmitCommand.
                if (SetProperty(ref _companyName, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (CompanyName != null)
                {
                    CompanyName.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        //first name
        public ValidatableBreProperty<BreStringFieldProperty, string> FirstName
        {
            get => _firstName;
            set
            {
                if (FirstName != null)
                {
                    FirstName.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _firstName, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (FirstName != null)
                {
                    FirstName.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        //last name
        public ValidatableBreProperty<BreStringFieldProperty, string> LastName
        {
            get => _lastName;
            set
            {
                if (LastName != null)
                {
                    LastName.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _lastName, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (LastName != null)
                {
                    LastName.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        //email
        public ValidatableBreProperty<BreStringFieldProperty, string> Email
        {
            get => _email;
            set
            {
                if (Email != null)
                {
                    Email.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _email, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (Email != null)
                {
                    Email.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        //company name
        public ValidatableBreProperty<BreStringFieldProperty, string> Company
        {
            get => _company;
            set
            {
                if (Company != null)
                {
                    Company.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _company, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (Company != null)
                {
                    Company.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> DialCodePrimary
        {
            get => _dialCodePrimary;
            set
            {
                if (DialCodePrimary != null)
                {
                    DialCodePrimary.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _dialCodePrimary, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (DialCodePrimary != null)
                {
                    DialCodePrimary.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> Salutation
        {
            get => _salutation;
            set
            {
                if (Salutation != null)
                {
                    Salutation.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _salutation, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (Salutation != null)
                {
                    Salutation.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        /// <summary>
        /// The picker choice is copied into Salutation.Value, so Salutation must already be set.
        /// InitializeAsync assigns Salutation before it first sets this property.
        /// </summary>
        public string SelectedSalutation
        {
            get => _selectedSalutation;
            set
            {
                if (SetProperty(ref _selectedSalutation, value))
                {
                    Salutation.Value = value;
                }
            }
        }

        public Country PrimarySelectedCountry
        {
            get => _primarySelectedCountry;
            set
            {
                // Selecting a country writes its Id into DialCodePrimary.Value, or null when the
                // selection is cleared. DialCodePrimary must therefore exist before this setter
                // runs.
                if (SetProperty(ref _primarySelectedCountry, value))
                {
                    DialCodePrimary.Value = _primarySelectedCountry?.Id;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> DialCodeSecondary
        {
            get => _dialCodeSecondary;
            set
            {
                if (DialCodeSecondary != null)
                {
                    DialCodeSecondary.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _dialCodeSecondary, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (DialCodeSecondary != null)
                {
                    DialCodeSecondary.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public Country SecondarySelectedCountry
        {
            get => _secondarySelectedCountry;
            set
            {
                // Mirrors PrimarySelectedCountry, writing the country Id into
                // DialCodeSecondary.Value.
                if (SetProperty(ref _secondarySelectedCountry, value))
                {
                    DialCodeSecondary.Value = _secondarySelectedCountry?.Id;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> PrimaryPhoneNumber
        {
            get => _primaryPhoneNumber;
            set
            {
                if (PrimaryPhoneNumber != null)
                {
                    PrimaryPhoneNumber.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _primaryPhoneNumber, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (PrimaryPhoneNumber != null)
                {
                    PrimaryPhoneNumber.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> SecondaryPhoneNumber
        {
            get => _secondaryPhoneNumber;
            set
            {
                if (SecondaryPhoneNumber != null)
                {
                    SecondaryPhoneNumber.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _secondaryPhoneNumber, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (SecondaryPhoneNumber != null)
                {
                    SecondaryPhoneNumber.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        //Address1
        public ValidatableBreProperty<BreStringFieldProperty, string> Address1
        {
            get => _address1;
            set
            {
                if (Address1 != null)
                {
                    Address1.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _address1, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (Address1 != null)
                {
                    Address1.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        //Address2
        public ValidatableBreProperty<BreStringFieldProperty, string> Address2
        {
            get => _address2;
            set
            {
                if (Address2 != null)
                {
                    Address2.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _address2, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (Address2 != null)
                {
                    Address2.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        //Address3
        public ValidatableBreProperty<BreStringFieldProperty, string> Address3
        {
            get => _address3;
            set
            {
                if (Address3 != null)
                {
                    Address3.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _address3, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (Address3 != null)
                {
                    Address3.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> City
        {
            get => _city;
            set
            {
                if (City != null)
                {
                    City.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _city, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (City != null)
                {
                    City.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        //County / Province / State
        public ValidatableBreProperty<BreStringFieldProperty, string> CountyStateProvince
        {
            get => _countyStateProvince;
            set
            {
                if (CountyStateProvince != null)
                {
                    CountyStateProvince.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _countyStateProvince, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (CountyStateProvince != null)
                {
                    CountyStateProvince.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public ObservableCollection<CountyStateProvince> CountyStateProvinces
        {
            get => _countyStateProvinces;
            set => SetProperty(ref _countyStateProvinces, value);
        }

        public CountyStateProvince SelectedCountyStateProvince
        {
            get => _selectedCountyStateProvince;
            set
            {
                // The selected entry's Id becomes the county/state value. Its display name is read
                // separately in UpdateContactData through StateName.
                if (SetProperty(ref _selectedCountyStateProvince, value))
                {
                    CountyStateProvince.Value = _selectedCountyStateProvince?.Id;
                }
            }
        }

        //CountryRegion
        public Country SelectedCountyRegion
        {
            get => _selectedCountyRegion;
            set
            {
                // Unlike the other picker setters, this one checks CountryRegion for null. It
                // stores the country's Name, not its Id, into CountryRegion.Value, and that value
                // change drives CountryRegionValueChanged.
                if (SetProperty(ref _selectedCountyRegion, value) && CountryRegion != null)
                {
                    CountryRegion.Value = _selectedCountyRegion?.Name;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> CountryRegion
        {
            get => _countryRegion;
            set
            {
                if (CountryRegion != null)
                {
                    CountryRegion.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _countryRegion, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (CountryRegion != null)
                {
                    CountryRegion.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> ZipCode
        {
            get => _zipCode;
            set
            {
                if (ZipCode != null)
                {
                    ZipCode.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _zipCode, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (ZipCode != null)
                {
                    ZipCode.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public IEnumerable<LanguageDto> Languages
        {
            get => _languages;
            set => SetProperty(ref _languages, value);
        }

        public LanguageDto SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                // The language Name is stored in PreferredLanguage.Value. InitializeAsync,
                // however, matches the incoming PreferredLanguage.Value against the language Id.
                if (SetProperty(ref _selectedLanguage, value))
                {
                    PreferredLanguage.Value = _selectedLanguage?.Name;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> PreferredLanguage
        {
            get => _preferredLanguage;
            set
            {
                if (PreferredLanguage != null)
                {
                    PreferredLanguage.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _preferredLanguage, value))
                {
                    SubmitCommand?.ChangeCanExecute();
                }

                if (PreferredLanguage != null)
                {
                    PreferredLanguage.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public BreBoolFieldProperty IsSecondaryContact
        {
            get => _isSecondaryContact;
            set => SetProperty(ref _isSecondaryContact, value);
        }

        public BreBoolFieldProperty CcOnInvoices
        {
            get => _ccOnInvoices;
            set => SetProperty(ref _ccOnInvoices, value);
        }

        public BreBoolFieldProperty IsPrimaryContact
        {
            get => _isPrimaryContact;
            set => SetProperty(ref _isPrimaryContact, value);
        }
        public BreBoolFieldProperty IsInvoiceContact
        {
            get => _isInvoiceContact;
            set => SetProperty(ref _isInvoiceContact, value);
        }
        public BreBoolFieldProperty IsAccountPayableContact
        {
            get => _isAccountPayableContact;
            set => SetProperty(ref _isAccountPayableContact, value);
        }
        public BreBoolFieldProperty ResidesInCenter
        {
            get => _residesInCenter;
            set => SetProperty(ref _residesInCenter, value);
        }
        public BreBoolFieldProperty CanChargeToCompanyAccount
        {
            get => _canChargeToCompanyAccount;
            set => SetProperty(ref _canChargeToCompanyAccount, value);
        }

        public ObservableCollection<string> Titles
        {
            get => _titles;
            set => SetProperty(ref _titles, value);
        }

        /// <summary>
        /// Validate runs on every CanExecute query, so it is cheap and only peeks at each field's
        /// validity.
        /// </summary>
        protected virtual bool CanExecuteContinue => Validate() && !IsBusy;

        /// <summary>
        /// Read from configuration on each access and interpreted as seconds. For example, "90"
        /// gives 90, while a missing or non-numeric setting such as "abc" gives 60.
        /// </summary>
        protected int PollingTimeout
        {
            get
            {
                var timeoutSetting = _configuration.GetString("jobStatusPollingTimeout");
                return int.TryParse(timeoutSetting, out var timeoutValue)
                    ? timeoutValue
                    : 60;
            }
        }

        /// <summary>
        /// Base navigation runs first, and then each optional parameter is applied. A parameter
        /// that is absent leaves the matching state as it was.
        /// </summary>
        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            // If no contact parameter is passed, Contact keeps any earlier value, and the account
            // check below uses that value.
            if (navigationParameters.TryGetValue<BribeTec.Common.Data.Service.Contact>("contact", out var contact))
            {
                Contact = contact;
            }

            if (navigationParameters.TryGetValue<bool>("editContact", out var editContact) && editContact)
            {
                AddContact = false;
                Title = Translator.Translate("EditContactPageTitle");
            }

            if (navigationParameters.TryGetValue<string>("companyName", out var companyName))
            {
                _companyNameParameter = companyName;
            }

            // Only awaitable parameters carry a completion source. With plain parameters, the
            // field stays as it was, and OnNavigatingAway has nothing to complete.
            if (navigationParameters is AwaitableNavigationParameters<BribeTec.Common.Data.Service.Contact> awaitableNavigationParameters)
            {
                _callerPageAwaitTaskCompletionSource = awaitableNavigationParameters.TaskCompletionSource;
            }

            // Both service calls start here and are not awaited, so navigation is not held up.
            // They are awaited only when a role toggle needs them.
            if (!string.IsNullOrWhiteSpace(Contact?.AccountId))
            {
                _initialzeExistingContactsTask = ManagerService.GetContactsByAcccountId(Contact?.AccountId);
                _initializeAccountTask = ManagerService.GetAccount(Contact?.AccountId);
            }
        }

        /// <summary>
        /// TrySetResult(null) completes the caller's awaited task with no contact when the page is
        /// left. If a result was already set, TrySetResult returns false and that result stands.
        /// The method always returns true.
        /// </summary>
        public override async Task<bool> OnNavigatingAway()
        {
            await Task.Run(() => _callerPageAwaitTaskCompletionSource?.TrySetResult(null));
            return true;
        }

        /// <summary>
        /// Languages are sorted by Name for the picker. A service failure is sent to telemetry, and
        /// Languages keeps its previous value.
        /// </summary>
        protected async Task InitializeLanguagesAsync()
        {
            try
            {
                var languages = await ManagerService.GetLanguages();
                Languages = languages.OrderBy(item => item.Name).ToList();
            }
            catch (Exception exc)
            {
                await TelemetryService.TrackError(exc);
            }
        }

        /// <summary>
        /// Reference values are filtered to the four allowed descriptions, in the order the service
        /// returns them. There is no catch here, so a service error reaches the caller.
        /// InitializeAsync reads Titles without a null check, so this must finish before it.
        /// </summary>
        protected async Task InitializeSalutationAsync()
        {
            var salutation = await ManagerService.GetReferenceValues("Salutation").ConfigureAwait(false);
            Titles = salutation.Where(x => _allowedSalutations.Contains(x.Description)).Select(x => x.Description).ToObservableCollection();
        }

        /// <summary>
        /// Job role DTOs become JobRole items. InitializeAsync also reads JobRoles without a null
        /// check, so this has to complete first.
        /// </summary>
        protected async Task InitializeJobRolesAsync()
        {
            var jobRoles = await ManagerService.GetJobRoles().ConfigureAwait(false);
            JobRoles = jobRoles.Select(k => BribeTec.Common.Data.JobRole.FromDto(k)).ToObservableCollection();
        }

        /// <summary>
        /// Loads the states for the current country without changing any validation rules. It needs
        /// CountyStateProvince to be set. It does nothing if no country is selected, and any error
        /// goes to telemetry.
        /// </summary>
        protected async Task InitializeCountryStates()
        {
            try
            {
                if (SelectedCountyRegion != null)
                {
                    var countryStateProvinces = await ManagerService.GetCountyStateProvinces(SelectedCountyRegion.Id).ConfigureAwait(false);

                    // The field is shown only when the service returned at least one entry. If it
                    // returned null, the old list stays bound but hidden; if it returned an empty
                    // list, the list is replaced with an empty one.
                    CountyStateProvince.Rules.IsVisible = countryStateProvinces != null && countryStateProvinces.Any();

                    if (countryStateProvinces != null)
                    {
                        CountyStateProvinces = new ObservableCollection<CountyStateProvince>(countryStateProvinces.Select(k => BribeTec.Common.Data.CountyStateProvince.FromDto(k)));
                    }

                    // The stored state value is matched against the new list's Ids. No match
                    // clears the selection, and through the setter that clears
                    // CountyStateProvince.Value too.
                    SelectedCountyStateProvince = CountyStateProvinces?.FirstOrDefault(x => x.Id == CountyStateProvince.Value);
                }
            }
            catch (Exception exc)
            {
                await TelemetryService.TrackError(exc);
            }
        }

        /// <summary>
        /// An existing source is cancelled before being disposed, so work holding its token stops.
        /// A fresh source with the PollingTimeout deadline then replaces it. For example, with the
        /// default of 60, the new token cancels 60 seconds after this call.
        /// </summary>
        protected void SetCancellation()
        {
            if (_cancellationTokenSource != null && _cancellationTokenSource.Token.CanBeCanceled)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();

            }

            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(PollingTimeout));
        }

        /// <summary>
        /// All listed fields must exist and pass PeekIsValid, so any null field fails the check.
        /// The two phone fields must also have no entries in Errors, which the phone commands fill
        /// when the service rejects a number. JobRole is not part of this check.
        /// </summary>
        protected virtual bool Validate()
        {
            return (CompanyName?.PeekIsValid() ?? false)
                && (Salutation?.PeekIsValid() ?? false)
                && (FirstName?.PeekIsValid() ?? false)
                && (LastName?.PeekIsValid() ?? false)
                && (DialCodePrimary?.PeekIsValid() ?? false)
                && (PrimaryPhoneNumber?.PeekIsValid() ?? false)
                && !(PrimaryPhoneNumber?.Errors?.Any() ?? false)
                && (DialCodeSecondary?.PeekIsValid() ?? false)
                && (SecondaryPhoneNumber?.PeekIsValid() ?? false)
                && !(SecondaryPhoneNumber?.Errors?.Any() ?? false)
                && (Address1?.PeekIsValid() ?? false)
                && (Address2?.PeekIsValid() ?? false)
                && (Address3?.PeekIsValid() ?? false)
                && (City?.PeekIsValid() ?? false)
                && (CountyStateProvince?.PeekIsValid() ?? false)
                && (CountryRegion?.PeekIsValid() ?? false)
                && (ZipCode?.PeekIsValid() ?? false)
                && (PreferredLanguage?.PeekIsValid() ?? false)
                && (Email?.PeekIsValid() ?? false);
        }

        /// <summary>
        /// The order of steps matters. The pickers (Titles, JobRoles, Countries,
        /// CountyStateProvinces, Languages) should be filled first so the selections below can be
        /// matched. Each wrapper is assigned before its ValueChanged handler is attached, and the
        /// handler before its selection is set. The method ends by running both phone checks.
        /// </summary>
        protected virtual async Task InitializeAsync(T breMetadata)
        {
            IsContactActive = breMetadata.IsContactActive;
            // Every change to the active flag goes to CheckAndShowErrorMessage. It does nothing
            // here, and derived classes can override it to react.
            IsContactActive.ValueChanged += async (sender, e) => await CheckAndShowErrorMessage().ConfigureAwait(false);

            CompanyName = breMetadata.CompanyName.ToValidatableProperty();
            // The navigation company name replaces the metadata value only when it is not empty.
            if (!string.IsNullOrEmpty(_companyNameParameter))
            {
                CompanyName.Value = _companyNameParameter;
            }

            Salutation = breMetadata.Salutation.ToValidatableProperty();
            Salutation.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };
            // Only a value that matches one of the allowed titles is selected. If there is no
            // match the selection is null, and the setter writes that back into Salutation.Value
            // only when the selection actually changed.
            SelectedSalutation = Titles.FirstOrDefault(x => x == Salutation.Value);

            FirstName = breMetadata.FirstName.ToValidatableProperty();
            FirstName.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };

            LastName = breMetadata.LastName.ToValidatableProperty();
            LastName.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };

            Email = breMetadata.Email.ToValidatableProperty();
            // An email format rule is added on top of whatever rules came from the metadata. The
            // translated message is shown when the value fails it.
            Email.Validations.Add(new BribeTec.Common.Data.Validation.EmailValidationRule<string>() { ValidationMessage = Translator.Translate("InvalidEmailMessage") });
            Email.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };

            DialCodePrimary = breMetadata.DialCodePrimary.ToValidatableProperty();
            DialCodePrimary.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };
            // The stored dial code is matched against country Ids. A match sets the picker, and
            // through the setter writes the same Id back. A null Countries list leaves the picker
            // empty.
            PrimarySelectedCountry = Countries?.FirstOrDefault(x => x.Id == DialCodePrimary.Value);

            DialCodeSecondary = breMetadata.DialCodeSecondary.ToValidatableProperty();
            DialCodeSecondary.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };
            SecondarySelectedCountry = Countries?.FirstOrDefault(x => x.Id == DialCodeSecondary.Value);

            PrimaryPhoneNumber = breMetadata.PrimaryNumber.ToValidatableProperty();
            PrimaryPhoneNumber.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };

            SecondaryPhoneNumber = breMetadata.SecondaryNumber.ToValidatableProperty();
            SecondaryPhoneNumber.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };

            JobRole = breMetadata.JobRole.ToValidatableProperty();
            JobRole.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };
            // JobRoles is enumerated without a null check. Matching is by Description, the same
            // text UpdateContactData later saves as the job title.
            SelectedJobRole = JobRoles.FirstOrDefault(x => x.Description == JobRole?.Value);

            Address1 = breMetadata.Address1.ToValidatableProperty();
            Address1.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };
            // Address2 and Address3 get no ValueChanged handler. Submit is refreshed for them only
            // through IsValidChanged.
            Address2 = breMetadata.Address2.ToValidatableProperty();
            Address3 = breMetadata.Address3.ToValidatableProperty();

            City = breMetadata.City.ToValidatableProperty();
            City.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };

            CountyStateProvince = breMetadata.CountyStateProvince.ToValidatableProperty();
            CountyStateProvince.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };

            // Matched against the current county/state list, if any. CountryRegionValueChanged
            // repeats this after it loads the list for the country.
            SelectedCountyStateProvince = CountyStateProvinces?.FirstOrDefault(x => x.Id == CountyStateProvince.Value);

            CountryRegion = breMetadata.CountryRegion.ToValidatableProperty();
            // Attached before the country is selected, so a value change raised by the next two
            // lines reaches CountryRegionValueChanged. That method loads the states and sets the
            // zip and state rules for the country.
            CountryRegion.ValueChanged += async (sender, e) => await CountryRegionValueChanged().ConfigureAwait(false);
            // The incoming CountryRegion value is matched against country Ids. For example, a
            // stored value equal to a country's Id selects that country, and the setter then
            // replaces the value with the country's Name.
            SelectedCountyRegion = Countries?.FirstOrDefault(x => x.Id == CountryRegion.Value);
            // Written again so CountryRegion holds the name even when the selection did not change
            // and the setter skipped its write. With no match, the value becomes null.
            CountryRegion.Value = SelectedCountyRegion?.Name;

            ZipCode = breMetadata.ZipPostCode.ToValidatableProperty();
            ZipCode.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };

            PreferredLanguage = breMetadata.PreferredLanguage.ToValidatableProperty();
            PreferredLanguage.ValueChanged += (sender, e) => { SubmitCommand?.ChangeCanExecute(); };
            // Matches by Id. The selection setter then stores the language Name in
            // PreferredLanguage.Value.
            SelectedLanguage = Languages?.FirstOrDefault(x => x.Id == PreferredLanguage.Value);

            // The boolean role and option fields are taken over as they are. The toggle commands
            // and UpdateContactData read their CurrentValue.
            IsPrimaryContact = breMetadata.PrimaryContact;
            IsInvoiceContact = breMetadata.InvoiceContactPrimary;
            CcOnInvoices = breMetadata.CcOnInvoices;
            IsSecondaryContact = breMetadata.SecondaryContact;
            IsAccountPayableContact = breMetadata.AccountsPayableContact;
            ResidesInCenter = breMetadata.ResidesInCentre;
            CanChargeToCompanyAccount = breMetadata.CanChargeToCompanyAccount;
            InvoicesIssued = breMetadata.InvoicesIssued;

            // Running both phone checks now validates and formats numbers loaded with the contact,
            // so the formatted values are ready before any submit.
            await UnfocusedPrimaryPhoneCommand?.ExecuteAsync();
            await UnfocusedSecondaryPhoneCommand?.ExecuteAsync();
        }

        /// <summary>
        /// Marks the view model busy, which also disables submit through SetIsBusy. It then asks
        /// the service to check the primary number against the selected country's ISO code. The
        /// outcome is stored in the field's errors and validity and in
        /// _primaryFormattedPhoneNumber.
        /// </summary>
        private async Task ExecuteUnfocusedPrimaryPhoneCommand()
        {
            await SetIsBusy(true).ConfigureAwait(false);
            try
            {
                if (!string.IsNullOrWhiteSpace(PrimaryPhoneNumber?.Value)
                    && PrimarySelectedCountry != null)
                {
                    // Cleared before the call, so a failed or rejected check never leaves an older
                    // formatted number in place.
                    _primaryFormattedPhoneNumber = null;
                    IsPrimaryPhoneValidating = true;
                    var validateRequest = new PhoneValidationRequest
                    {
                        CountryISOCode2 = PrimarySelectedCountry.CountryIsoCode2,
                        PhoneNumbers = new List<string> { PrimaryPhoneNumber.Value }
                    };

                    var validationResult = await ManagerService.ValidatePhoneNumber(validateRequest).ConfigureAwait(false);

                    // Any entry in InvalidPhoneNumbers marks the field invalid, with a translated
                    // error, and the formatted number stays null. A null result falls through to
                    // the else branch.
                    if (validationResult?.InvalidPhoneNumbers.Any() == true)
                    {
                        PrimaryPhoneNumber.Errors = new List<string> { Translator.Translate("PhoneNumberNotValidForCountry") };
                        PrimaryPhoneNumber.IsValid = false;
                    }
                    else
                    {
                        // Only the first formatted number is kept, since the request holds a
                        // single number. Validate then recomputes the field's state from its
                        // rules.
                        _primaryFormattedPhoneNumber = validationResult?.FormattedPhoneNumbers?.FirstOrDefault();
                        PrimaryPhoneNumber.Validate();
                    }
                }
                else
                {
                    // With no number or no country, nothing is sent to the service and the
                    // formatted value is cleared.
                    _primaryFormattedPhoneNumber = null;
                    IsPrimaryPhoneValidating = false;
                }
            }
            catch (Exception exc)
            {
                await TelemetryService.TrackError(exc);
            }

            // These resets run after both branches and after a caught exception, so the spinner
            // and busy state never stay on. Exceptions are only sent to telemetry.
            IsPrimaryPhoneValidating = false;
            await SetIsBusy(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Same flow as the primary phone check, using the secondary number, the secondary country
        /// and _secondaryFormattedPhoneNumber.
        /// </summary>
        private async Task ExecuteUnfocusedSecondaryPhoneCommand()
        {
            await SetIsBusy(true).ConfigureAwait(false);
            try
            {
                if (!string.IsNullOrWhiteSpace(SecondaryPhoneNumber?.Value)
                    && SecondarySelectedCountry != null)
                {
                    _secondaryFormattedPhoneNumber = null;
                    IsSecondaryPhoneValidating = true;
                    var validateRequest = new PhoneValidationRequest
                    {
                        CountryISOCode2 = SecondarySelectedCountry.CountryIsoCode2,
                        PhoneNumbers = new List<string> { SecondaryPhoneNumber.Value }
                    };

                    var validationResult = await ManagerService.ValidatePhoneNumber(validateRequest).ConfigureAwait(false);

                    // Checks for null explicitly, with the same effect as the primary version. A
                    // rejected number sets the error and marks the field invalid.
                    if (validationResult != null && validationResult.InvalidPhoneNumbers.Any())
                    {
                        SecondaryPhoneNumber.Errors = new List<string> { Translator.Translate("PhoneNumberNotValidForCountry") };
                        SecondaryPhoneNumber.IsValid = false;
                    }
                    else
                    {
                        _secondaryFormattedPhoneNumber = validationResult?.FormattedPhoneNumbers?.FirstOrDefault();
                        SecondaryPhoneNumber.Validate();
                    }
                }
                else
                {
                    _secondaryFormattedPhoneNumber = null;
                    IsSecondaryPhoneValidating = false;
                }
            }
            catch (Exception exc)
            {
                await TelemetryService.TrackError(exc);
            }

            IsSecondaryPhoneValidating = false;
            await SetIsBusy(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles country changes. It loads the states for the selected country, reselects the
        /// stored state, and sets whether the zip code and state are required. If no country is
        /// selected it returns early, and any failure goes to telemetry.
        /// </summary>
        private async Task CountryRegionValueChanged()
        {
            var country = SelectedCountyRegion;
            if (country == null)
            {
                return;
            }

            try
            {
                var countryStateProvinces = await ManagerService.GetCountyStateProvinces(country.Id).ConfigureAwait(false);

                // The visibility and list rules here are the same as in InitializeCountryStates.
                CountyStateProvince.Rules.IsVisible = countryStateProvinces != null && countryStateProvinces.Any();

                if (countryStateProvinces != null)
                {
                    CountyStateProvinces = new ObservableCollection<CountyStateProvince>(countryStateProvinces.Select(k => BribeTec.Common.Data.CountyStateProvince.FromDto(k)));
                }

                SelectedCountyStateProvince = CountyStateProvinces?.FirstOrDefault(x => x.Id == CountyStateProvince.Value);

                // The rules depend on the country's options. For example, a country whose
                // IsPostCodeMandatory is true makes the zip code required, while null options make
                // both fields optional.
                SetZipCodeValidations(country);
                SetCountyStateProvinceValidations(country);

                // Required flags may have changed, so the submit button's state is asked for
                // again.
                SubmitCommand?.ChangeCanExecute();
            }
            catch (Exception exc)
            {
                await TelemetryService.TrackError(exc);
            }
        }

        /// <summary>
        /// The required flag comes from the country's options, or false when they are missing. The
        /// label is refreshed, and the required rule is then added, or removed and the field
        /// validated again.
        /// </summary>
        private void SetZipCodeValidations(Country country)
        {
            ZipCode.Rules.IsRequired = country?.Options?.IsPostCodeMandatory ?? false;

            OnPropertyChanged(nameof(ZipCodeDisplayName));
            if (ZipCode?.Rules.IsRequired ?? false)
            {
                // The message puts the field's display name into the translated "required" text.
                ZipCode.AddRule(new RequiredValidationRule<string>() { ValidationMessage = string.Format(Translator.Translate("FieldIsRequiredLabel"), ZipCode?.Rules.DisplayName) });
            }
            else
            {
                // Every string required rule is removed, not just one. Validate then recomputes
                // the field's state without them.
                ZipCode.Validations.RemoveAll(rule => rule is RequiredValidationRule<string>);
                ZipCode.Validate();
            }
        }

        /// <summary>
        /// Same steps as SetZipCodeValidations, driven by IsStateMandatory and applied to the
        /// county/state field.
        /// </summary>
        private void SetCountyStateProvinceValidations(Country country)
        {
            CountyStateProvince.Rules.IsRequired = country?.Options?.IsStateMandatory ?? false;

            OnPropertyChanged(nameof(CountyStateProvinceDisplayName));
            if (CountyStateProvince?.Rules.IsRequired ?? false)
            {
                CountyStateProvince.AddRule(new RequiredValidationRule<string>() { ValidationMessage = string.Format(Translator.Translate("FieldIsRequiredLabel"), CountyStateProvince?.Rules.DisplayName) });
            }
            else
            {
                CountyStateProvince.Validations.RemoveAll(rule => rule is RequiredValidationRule<string>);
                CountyStateProvince.Validate();
            }
        }

        /// <summary>
        /// Shared handler that the validatable setters attach, so any validity change re-checks
        /// submit.
        /// </summary>
        private void ValidatableProperty_IsValidChanged(object sender, EventArgs e)
            => SubmitCommand?.ChangeCanExecute();

        /// <summary>
        /// Mr. maps to Male, and Miss, Mrs. and Ms. map to Female. Any other salutation, including
        /// null, gives Unknown.
        /// </summary>
        protected Gender GetGender()
        {
            var gender = Gender.Unknown;

            switch (SelectedSalutation)
            {
                case "Miss":
                    gender = Gender.Female;
                    break;
                case "Mr.":
                    gender = Gender.Male;
                    break;
                case "Mrs.":
                    gender = Gender.Female;
                    break;
                case "Ms.":
                    gender = Gender.Female;
                    break;
            }

            return gender;
        }

        /// <summary>
        /// Overwrites the given contact's fields with the form values and returns that same object.
        /// isNew decides where the charge-to-account flag is stored. Phones, email, address and
        /// extended data are rebuilt rather than merged, except that other additional phones are
        /// kept.
        /// </summary>
        protected BribeTec.Common.Data.Service.Contact UpdateContactData(BribeTec.Common.Data.Service.Contact contactToUpdate, bool isNew)
        {
            contactToUpdate.FirstName = FirstName.Value;
            contactToUpdate.LastName = LastName.Value;

            // The primary phone is always written as type 1000. It uses the service-formatted
            // number when there is one, and otherwise the dialing code followed by the raw input.
            // For example, code "44" and input "123" give "44123". With no country, only the raw
            // input is used.
            contactToUpdate.PhoneObject = new Phone
            {
                PhoneTypeId = 1000,
                Number = _primaryFormattedPhoneNumber ?? ($"{PrimarySelectedCountry?.DialingCode}{PrimaryPhoneNumber.Value}")
            };

            // The secondary phone is written only when a formatted number exists, or when a
            // country and a non-empty number are both set. Otherwise the existing additional
            // phones are left as they are.
            if (!string.IsNullOrEmpty(_secondaryFormattedPhoneNumber) || (SecondarySelectedCountry != null && !string.IsNullOrEmpty(SecondaryPhoneNumber.Value)))
            {
                var phoneNumberValue = _secondaryFormattedPhoneNumber ?? $"{SecondarySelectedCountry?.DialingCode}{SecondaryPhoneNumber.Value}";

                contactToUpdate.AdditionalPhones = contactToUpdate.AdditionalPhones ?? new List<Phone>();
                // The first existing type-2000 phone is updated in place, so any other additional
                // phones are kept.
                if (contactToUpdate.AdditionalPhones.Any(x => x.PhoneTypeId == 2000))
                {
                    contactToUpdate.AdditionalPhones.First(x => x.PhoneTypeId == 2000).Number = phoneNumberValue;
                }
                else
                {
                    // A copy of the list gets the new entry, and the copy is assigned back instead
                    // of adding to the original sequence.
                    var phonesList = contactToUpdate.AdditionalPhones.ToList();

                    phonesList.Add(new Phone { PhoneTypeId = 2000, Number = phoneNumberValue });

                    contactToUpdate.AdditionalPhones = phonesList;
                }
            }

            contactToUpdate.EmailObject = new Email
            {
                EmailTypeId = 1000,
                EmailValue = Email?.Value
            };
            contactToUpdate.PreferredLanguageId = SelectedLanguage?.Id;
            contactToUpdate.Gender = GetGender();
            // CurrentValue has to hold a value here, since .Value is read directly.
            contactToUpdate.IsActive = IsContactActive.CurrentValue.Value;

            contactToUpdate.Salutation = SelectedSalutation;

            contactToUpdate.JobTitle = SelectedJobRole?.Description;

            // The address is rebuilt from the form. The state name comes from the picker
            // selection, while the state id comes from the field value.
            contactToUpdate.Address = new BribeTec.Common.Data.Address()
            {
                AddressTypeId = 1000,
                City = City.Value,
                CountryIsoCode = SelectedCountyRegion?.Id,
                Street1 = Address1.Value,
                Street2 = Address2.Value,
                Street3 = Address3.Value,
                StateOrProvince = SelectedCountyStateProvince?.StateName,
                StateOrProvinceId = CountyStateProvince?.Value,
                ZipCode = ZipCode.Value
            };

            // This list replaces any earlier extended data. It records the ISO ids of the two
            // phone countries, which may be null.
            contactToUpdate.ExtendedData = new List<ExtendedData>
            {
                new ExtendedData { Key = "primaryPhoneCountryIsoCode", Value = PrimarySelectedCountry?.Id },
                new ExtendedData { Key = "secondaryPhoneCountryIsoCode", Value = SecondarySelectedCountry?.Id },
            };

            contactToUpdate.AccountOptions = contactToUpdate.AccountOptions ?? new Dictionary<string, bool>();

            // A new contact gets the charge flag as a property, while an existing contact gets it
            // in AccountOptions. The cc flag always goes into AccountOptions.
            if (isNew)
            {
                contactToUpdate.CanChargeToCompanyAccount = CanChargeToCompanyAccount?.CurrentValue ?? default;
            }
            else
            {
                contactToUpdate.AccountOptions["canChargeToCompanyAccount"] = CanChargeToCompanyAccount?.CurrentValue ?? default;
            }

            contactToUpdate.AccountOptions["ccOnInvoiceEmails"] = CcOnInvoices?.CurrentValue ?? default;

            // Options and AccountOptions are created when missing, and existing keys are
            // overwritten. Keys not set here keep their values.
            contactToUpdate.Options = contactToUpdate.Options ?? new Dictionary<string, bool>();

            contactToUpdate.Options["isInCentre"] = ResidesInCenter?.CurrentValue ?? default;
            contactToUpdate.Options["isInvoiceContact"] = IsInvoiceContact?.CurrentValue ?? default;
            // The accounts payable toggle is saved under the isCollectionsContact key.
            contactToUpdate.Options["isCollectionsContact"] = IsAccountPayableContact?.CurrentValue ?? default;
            contactToUpdate.Options["isSecondaryContact"] = IsSecondaryContact?.CurrentValue ?? default;
            contactToUpdate.Options["isPrimaryContact"] = IsPrimaryContact?.CurrentValue ?? default;

            return contactToUpdate;
        }

        /// <summary>
        /// After the base busy change finishes, whether it succeeded or failed, submit is asked to
        /// re-check. CanExecuteContinue depends on IsBusy.
        /// </summary>
        protected override Task SetIsBusy(bool busy)
        {
            return base.SetIsBusy(busy).ContinueWith((task) =>
            {
                SubmitCommand?.ChangeCanExecute();
            });
        }

        /// <summary>
        /// Runs when SubmitCommand executes, which happens only while CanExecuteContinue is true.
        /// </summary>
        protected abstract Task ExecuteSubmitCommand();

        /// <summary>
        /// Called whenever the active flag changes value. It does nothing unless a derived class
        /// overrides it.
        /// </summary>
        protected virtual Task CheckAndShowErrorMessage() => Task.CompletedTask;

        /// <summary>
        /// Shows a fixed translated info dialog that explains contact types.
        /// </summary>
        private async Task ExecuteShowContactTypeCommand()
            => await DialogService.DisplayMessage(Translator.Translate("InfoLabel"), Translator.Translate("ContactTypeMessage"), Translator.Translate("Ok")).ConfigureAwait(false);

        public abstract override TelemetryEventId TelemetryEventId { get; }

        public abstract override TelemetryRootEventId TelemetryRootEventId { get; }

        /// <summary>
        /// Flips the role flag, treating null as false. The check for another holder of the role
        /// runs only when the flag is turned on.
        /// </summary>
        private async Task ExecuteTogglePrimaryContactCommand()
        {
            IsPrimaryContact.CurrentValue = !(IsPrimaryContact?.CurrentValue ?? default);

            if (IsPrimaryContact?.CurrentValue ?? false)
            {
                await TryWarnUserOfUpdatedContactType(ContactRoleId.Primary, Translator.Translate(Resources.AppResources.PrimaryContact)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same as the primary toggle, for the accounts payable role.
        /// </summary>
        private async Task ExecuteToggleAccountPayableContactCommand()
        {
            IsAccountPayableContact.CurrentValue = !(IsAccountPayableContact?.CurrentValue ?? default);

            if (IsAccountPayableContact?.CurrentValue ?? false)
            {
                await TryWarnUserOfUpdatedContactType(ContactRoleId.AccountPayable, Translator.Translate(Resources.AppResources.AccountPayableContact)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same as the primary toggle, for the invoice role.
        /// </summary>
        private async Task ExecuteToggleInvoicesContactCommand()
        {
            IsInvoiceContact.CurrentValue = !(IsInvoiceContact?.CurrentValue ?? default);

            if (IsInvoiceContact?.CurrentValue ?? false)
            {
                await TryWarnUserOfUpdatedContactType(ContactRoleId.Invoice, Translator.Translate(Resources.AppResources.InvoiceContact)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Same as the primary toggle, for the secondary role.
        /// </summary>
        private async Task ExecuteToggleSecondaryContactCommand()
        {
            IsSecondaryContact.CurrentValue = !(IsSecondaryContact?.CurrentValue ?? default);

            if (IsSecondaryContact?.CurrentValue ?? false)
            {
                await TryWarnUserOfUpdatedContactType(ContactRoleId.Secondary, Translator.Translate(Resources.AppResources.SecondaryContact)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Tells the user which existing contact on the account already holds the role being turned
        /// on. It does nothing when there is no contact or when no account data was requested
        /// during navigation.
        /// </summary>
        private async Task TryWarnUserOfUpdatedContactType(ContactRoleId contactRole, string contactTypeName)
        {
            if (Contact == null || _initialzeExistingContactsTask == null)
            {
                return;
            }

            // Both background loads are awaited here. A failure in either one is rethrown at this
            // point to the calling toggle command.
            await _initialzeExistingContactsTask.ConfigureAwait(false);
            await _initializeAccountTask.ConfigureAwait(false);

            await _initializeAccountTask.ConfigureAwait(false);

            // The first account contact with a role whose RoleId equals the numeric value of
            // contactRole is taken as the current holder of that role.
            var existingAccountContactWithSameType = _initializeAccountTask.Result
                                                        .Contacts
                                                        .FirstOrDefault(k => k.ContactRoles
                                                                                .Any(r => r.RoleId == (int)contactRole));

            // The holder's ContactId is looked up in the loaded contacts to get a full name. If
            // nobody holds the role, or the id is not in the list, no warning is shown.
            var existingContactWihtSameType = _initialzeExistingContactsTask.Result
                                                .FirstOrDefault(k => k.Id == existingAccountContactWithSameType?.ContactId);

            if (existingContactWihtSameType == null)
            {
                return;
            }

            // The translated message is filled with the holder's full name and the role's display
            // name.
            await DialogService.DisplayMessage(
                            Translator.Translate("LblWarning"),
                            string.Format(Translator.Translate("ContactWillNoLongerBe"), existingContactWihtSameType.FullName, contactTypeName),
                            Translator.Translate("Ok")).ConfigureAwait(false);
        }
    }
}
