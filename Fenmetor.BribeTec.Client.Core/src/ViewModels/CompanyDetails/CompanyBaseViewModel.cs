/*
 * Backs both the add and the edit company screens. On arrival the lookups (countries, customer
 * types, brands) are loaded first, because InitializeFields matches the account's saved ids
 * against them. Then the company template is fetched, and one validated field is built per entry,
 * filled from the account with the template value as fallback. Selection properties such as
 * Country, SelectedCustomerType and SelectedBrand write their id into the matching field. Choosing
 * a country changes which fields are required and starts an asynchronous load of its states and
 * e-invoicing rules. Every field change re-queries Submit through SetField and RefreshSubmit, and
 * the screens call SetUpAccount to copy the fields back into Account.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails.BreMetadata;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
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
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails
{
    /// <summary>
    /// Company form shared by the add and edit company screens. On arrival it loads the company
    /// template ("CompanyCreateEdit") and the lookups (countries, customer types, brands), builds
    /// one validated field per template entry from the account being edited (a new one when
    /// adding) and enables Submit once every field passes its rules. Submit shows the confirmation
    /// dialog; the screens confirm through their own commands and write the fields back with
    /// SetUpAccount.
    /// </summary>
    public abstract class CompanyBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// Turns the fetched template into BreCompanyDetailsMetadata, whose entries become the
        /// fields.
        /// </summary>
        private readonly IBreMetadataFactory _breMetadataFactory;
        private readonly IConfiguration _configuration;

        private Account _account;
        private Contact _contact;
        private string _companyNameParameter;
        /// <summary>
        /// Holds at most the one contact set through Contact.
        /// </summary>
        private ObservableCollection<Contact> _contacts;
        private ObservableCollection<Location> _homeCenters;
        private Location _selectedHomeCenter;
        private ObservableCollection<Country> _countries;
        private Country _country;
        private Country _dialCodeCountry;
        private ObservableCollection<CountyStateProvince> _countyStateProvinces;
        private CountyStateProvince _countyStateProvince;
        private ObservableCollection<CustomerType> _customerTypes;
        private CustomerType _selectedCustomerType;
        private ObservableCollection<BrandStaticReferenceDto> _brands;
        /// <summary>
        /// The selection properties below have their own backing fields, which InitializeFields,
        /// SetCountryPrivate and LoadCountryDependentDataAsync sometimes set directly to skip the
        /// setters' side effects.
        /// </summary>
        private BrandStaticReferenceDto _selectedBrand;

        private ValidatableBreProperty<BreStringFieldProperty, string> _companyName;
        private ValidatableBreProperty<BreStringFieldProperty, string> _homeCenter;
        private ValidatableBreProperty<BreStringFieldProperty, string> _brand;
        private ValidatableBreProperty<BreStringFieldProperty, string> _corporateVenture;
        private ValidatableBreProperty<BreStringFieldProperty, string> _countryField;
        private ValidatableBreProperty<BreStringFieldProperty, string> _customerType;
        private ValidatableBreProperty<BreStringFieldProperty, string> _pricePlan;
        private ValidatableBreProperty<BreStringFieldProperty, string> _vatNumber;
        /// <summary>
        /// A plain property rather than a validated field, so it is not part of AllFields and never
        /// blocks Submit.
        /// </summary>
        private BreBoolFieldProperty _notVatRegistered;
        private ValidatableBreProperty<BreStringFieldProperty, string> _electronicInvoicingDetails;
        private ValidatableBreProperty<BreStringFieldProperty, string> _fiscalCode;
        private ValidatableBreProperty<BreStringFieldProperty, string> _pecEmail;
        private ValidatableBreProperty<BreStringFieldProperty, string> _sdiCode;
        private ValidatableBreProperty<BreStringFieldProperty, string> _email;
        private ValidatableBreProperty<BreStringFieldProperty, string> _dialCode;
        private ValidatableBreProperty<BreStringFieldProperty, string> _phoneNumber;
        private ValidatableBreProperty<BreStringFieldProperty, string> _address1;
        private ValidatableBreProperty<BreStringFieldProperty, string> _address2;
        private ValidatableBreProperty<BreStringFieldProperty, string> _address3;
        private ValidatableBreProperty<BreStringFieldProperty, string> _city;
        private ValidatableBreProperty<BreStringFieldProperty, string> _countyStateProvinceField;
        private ValidatableBreProperty<BreStringFieldProperty, string> _zipCode;

        protected CompanyBaseViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IBreMetadataFactory breMetadataFactory,
            IConfiguration configuration)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            _breMetadataFactory = breMetadataFactory;
            _configuration = configuration;

            // The dialog's confirm button is disabled while busy. SetIsBusy re-queries it together
            // with Submit.
            ConfirmationDialog = new ConfirmationDialogWithDescriptionViewModel(navigationService)
            {
                SubmitCommand = new AsyncCommand(ExecuteConfirmCommandAsync, () => !IsBusy)
            };
            // Submit is enabled only under the conditions in CanExecuteSubmit.
            SubmitCommand = new AsyncCommand(ExecuteSubmitCommand, () => CanExecuteSubmit);
            ToggleNotVatRegisteredCommand = new Command(ExecuteToggleNotVatRegistered);
        }

        public ConfirmationDialogWithDescriptionViewModel ConfirmationDialog { get; }

        public AsyncCommand SubmitCommand { get; }

        public Command ToggleNotVatRegisteredCommand { get; }

        /// <summary>
        /// The account being edited, or the one being built when adding a company.
        /// </summary>
        public Account Account
        {
            get => _account;
            set => SetProperty(ref _account, value);
        }

        /// <summary>
        /// The first (primary) contact of a new company, returned by the add-contact page.
        /// </summary>
        public Contact Contact
        {
            get => _contact;
            set
            {
                if (SetProperty(ref _contact, value))
                {
                    // The list shown on screen is rebuilt to hold just this contact, or nothing
                    // for null. Submit is re-queried because a new company cannot be submitted
                    // without a contact.
                    Contacts = value == null ? new ObservableCollection<Contact>() : new ObservableCollection<Contact> { value };
                    RefreshSubmit();
                }
            }
        }

        public ObservableCollection<Contact> Contacts
        {
            get => _contacts;
            set => SetProperty(ref _contacts, value);
        }

        /// <summary>
        /// Proposed company name (the text typed in the customer picker); it fills the name field
        /// as soon as that exists.
        /// </summary>
        public string CompanyNameParameter
        {
            get => _companyNameParameter;
            set
            {
                // The value is stored even when the field does not exist yet; InitializeFields
                // reads it then and gives it priority over the account's name.
                SetProperty(ref _companyNameParameter, value);
                if (CompanyName != null && !string.IsNullOrEmpty(value))
                {
                    CompanyName.Value = value;
                }
            }
        }

        public ObservableCollection<Location> HomeCenters
        {
            get => _homeCenters;
            set => SetProperty(ref _homeCenters, value);
        }

        /// <summary>
        /// The home centre also decides the corporate venture the company belongs to.
        /// </summary>
        public Location SelectedHomeCenter
        {
            get => _selectedHomeCenter;
            set
            {
                if (SetProperty(ref _selectedHomeCenter, value))
                {
                    // The field is null until InitializeFields has run.
                    if (HomeCenter != null)
                    {
                        HomeCenter.Value = value?.LocationNumber;
                    }

                    // Started without awaiting. LoadCorporateVentureAsync catches its own errors,
                    // so a failure cannot escape the setter.
                    _ = LoadCorporateVentureAsync(value);
                }
            }
        }

        public ObservableCollection<Country> Countries
        {
            get => _countries;
            set => SetProperty(ref _countries, value);
        }

        /// <summary>
        /// The selected country of the address. Choosing one reloads its states and its
        /// e-invoicing rules and makes the post code and state required where the country needs
        /// them.
        /// </summary>
        public Country Country
        {
            get => _country;
            set
            {
                if (SetProperty(ref _country, value))
                {
                    // OnCountryChanged runs first, so the required flags and the Submit state
                    // change at once, while states and e-invoicing rules arrive later.
                    OnCountryChanged();
                    _ = LoadCountryDependentDataAsync(value);
                }
            }
        }

        /// <summary>
        /// The country whose dialling code prefixes the phone number.
        /// </summary>
        public Country DialCodeCountry
        {
            get => _dialCodeCountry;
            set
            {
                if (SetProperty(ref _dialCodeCountry, value) && DialCode != null)
                {
                    // The field holds the country's Id, not its dialling code; SetUpAccount adds
                    // the dialling code.
                    DialCode.Value = value?.Id;
                }
            }
        }

        public ObservableCollection<CountyStateProvince> CountyStateProvinces
        {
            get => _countyStateProvinces;
            set => SetProperty(ref _countyStateProvinces, value);
        }

        /// <summary>
        /// The selected county, state or province of the address.
        /// </summary>
        public CountyStateProvince CountyStateProvince
        {
            get => _countyStateProvince;
            set
            {
                if (SetProperty(ref _countyStateProvince, value) && CountyStateProvinceField != null)
                {
                    CountyStateProvinceField.Value = value?.Id;
                }
            }
        }

        public ObservableCollection<CustomerType> CustomerTypes
        {
            get => _customerTypes;
            set => SetProperty(ref _customerTypes, value);
        }

        public CustomerType SelectedCustomerType
        {
            get => _selectedCustomerType;
            set
            {
                if (SetProperty(ref _selectedCustomerType, value))
                {
                    if (CustomerType != null)
                    {
                        CustomerType.Value = value?.Id;
                    }

                    // Whether the price plan can be edited depends on a customer type being
                    // chosen.
                    OverrideIsPricePlanEnabled();
                }
            }
        }

        public ObservableCollection<BrandStaticReferenceDto> Brands
        {
            get => _brands;
            set => SetProperty(ref _brands, value);
        }

        public BrandStaticReferenceDto SelectedBrand
        {
            get => _selectedBrand;
            set
            {
                if (SetProperty(ref _selectedBrand, value) && Brand != null)
                {
                    // As with the other selections, the field takes the id, and a null selection
                    // clears it.
                    Brand.Value = value?.Id;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> CompanyName { get => _companyName; set => SetField(ref _companyName, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> HomeCenter { get => _homeCenter; set => SetField(ref _homeCenter, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> Brand { get => _brand; set => SetField(ref _brand, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> CorporateVenture { get => _corporateVenture; set => SetField(ref _corporateVenture, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> CountryField { get => _countryField; set => SetField(ref _countryField, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> CustomerType { get => _customerType; set => SetField(ref _customerType, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> PricePlan { get => _pricePlan; set => SetField(ref _pricePlan, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> VatNumber { get => _vatNumber; set => SetField(ref _vatNumber, value); }

        public BreBoolFieldProperty NotVatRegistered
        {
            get => _notVatRegistered;
            // Uses SetProperty directly rather than SetField, so no validation handlers are
            // attached and changes to it do not re-query Submit by themselves.
            set => SetProperty(ref _notVatRegistered, value);
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> ElectronicInvoicingDetails { get => _electronicInvoicingDetails; set => SetField(ref _electronicInvoicingDetails, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> FiscalCode { get => _fiscalCode; set => SetField(ref _fiscalCode, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> PecEmail { get => _pecEmail; set => SetField(ref _pecEmail, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> SdiCode { get => _sdiCode; set => SetField(ref _sdiCode, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> Email { get => _email; set => SetField(ref _email, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> DialCode { get => _dialCode; set => SetField(ref _dialCode, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> PhoneNumber { get => _phoneNumber; set => SetField(ref _phoneNumber, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> Address1 { get => _address1; set => SetField(ref _address1, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> Address2 { get => _address2; set => SetField(ref _address2, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> Address3 { get => _address3; set => SetField(ref _address3, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> City { get => _city; set => SetField(ref _city, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> CountyStateProvinceField { get => _countyStateProvinceField; set => SetField(ref _countyStateProvinceField, value); }

        public ValidatableBreProperty<BreStringFieldProperty, string> ZipCode { get => _zipCode; set => SetField(ref _zipCode, value); }

        /// <summary>
        /// Seconds a create or update may take ("jobStatusPollingTimeout"); 60 when the setting is
        /// missing or not a number.
        /// </summary>
        protected int JobStatusPollingTimeout =>
            int.TryParse(_configuration?.GetString("jobStatusPollingTimeout"), out var timeout) ? timeout : 60;

        protected CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// Every field must pass its rules; a new company also needs its first contact.
        /// </summary>
        protected virtual bool CanExecuteSubmit =>
            !IsBusy
            && CompanyName != null
            && AllFields.All(f => f == null || f.PeekIsValid())
            && (!string.IsNullOrEmpty(Account?.Id) || Contact != null);

        /// <summary>
        /// Built afresh on each call, so a field replaced through SetField is always the one that
        /// gets checked.
        /// </summary>
        private IEnumerable<ValidatableBreProperty<BreStringFieldProperty, string>> AllFields => new[]
        {
            CompanyName, HomeCenter, Brand, CorporateVenture, CountryField, CustomerType, PricePlan, VatNumber,
            ElectronicInvoicingDetails, FiscalCode, PecEmail, SdiCode, Email, DialCode, PhoneNumber,
            Address1, Address2, Address3, City, CountyStateProvinceField, ZipCode
        };

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            // Coming back from the add-contact page keeps everything already entered.
            if (navigationParameters.NavigationMode == NavigationMode.Back)
            {
                // Returning here skips the reload, which would rebuild the fields and lose what
                // was typed and the contact just added.
                return;
            }

            if (navigationParameters.TryGetValue("account", out Account account))
            {
                Account = account;
            }

            // Without an "account" parameter an Account already held is kept; otherwise an empty
            // one is used for a new company.
            Account = Account ?? new Account();

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // Must come before InitializeFields, which looks up brands, customer types and
                // countries by id.
                await LoadLookupsAsync().ConfigureAwait(false);

                var template = await ManagerService.GetCompanyBusinessRules(SelectedCentreLocation?.LocationNumber, Account.Id).ConfigureAwait(false);
                // Without a template no fields can be built, so the user is told and sent back.
                if (template == null)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("NoBusinessRulesMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    await NavigationService.NavigateBackAsync(true).ConfigureAwait(false);
                    return;
                }

                InitializeFields(_breMetadataFactory.CreateMetadata<BreCompanyDetailsMetadata>(template));
            }
            catch (Exception ex)
            {
                // Any failure, whether in the lookups, the template or the field setup, shows a
                // generic error and leaves the page as it is.
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Shows the confirmation dialog of the screen.
        /// </summary>
        protected virtual Task ExecuteSubmitCommand()
        {
            // The dialog opens with a warning icon and the dialog's own title. What confirming
            // does is set by ExecuteConfirmCommandAsync on the dialog's submit command.
            NavigationService.TryDisplayDialogWithContent("thl-warning", ConfirmationDialog.Title, ConfirmationDialog);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Confirming without a screen-specific action only closes the dialog.
        /// </summary>
        protected virtual Task ExecuteConfirmCommandAsync() => NavigationService.PopDialog();

        /// <summary>
        /// A new company takes its price plan from its customer type, so the plan can be chosen only
        /// once a customer type is selected.
        /// </summary>
        protected virtual void OverrideIsPricePlanEnabled()
        {
            if (PricePlan != null)
            {
                // Without a customer type the price plan stays read-only; once one is chosen it
                // becomes editable.
                PricePlan.Rules.IsEditable = SelectedCustomerType != null;
            }
        }

        /// <summary>
        /// Selects the country without reloading what depends on it (the edit screen passes the
        /// country the account already has).
        /// </summary>
        protected void SetCountryPrivate(Country country)
        {
            // The backing field is set directly, so OnCountryChanged and the states and
            // e-invoicing load do not run. The instance from Countries is preferred so that a
            // picker bound to that list shows it; if no match exists, the given object is used.
            _country = Countries?.FirstOrDefault(c => c.Id == country?.Id) ?? country;
            OnPropertyChanged(nameof(Country));
            if (CountryField != null)
            {
                CountryField.Value = _country?.Id;
            }
        }

        /// <summary>
        /// Sets one extended data entry of the account, adding it when the key is new.
        /// </summary>
        protected void UpdateOrAddExtendedData(string key, string value)
        {
            // Account must not be null here. The entries are copied into a new list, which is
            // assigned back to Account.ExtendedData.
            var extendedData = Account.ExtendedData?.ToList() ?? new List<ExtendedData>();
            // Only the first entry with the key is updated. For example, setting "BrandId" to "7"
            // on an account that has no "BrandId" entry adds one, and a second call changes its
            // value to the new one. A null value is stored as it is.
            var entry = extendedData.FirstOrDefault(x => x.Key == key);
            if (entry == null)
            {
                extendedData.Add(new ExtendedData { Key = key, Value = value });
            }
            else
            {
                entry.Value = value;
            }

            Account.ExtendedData = extendedData;
        }

        /// <summary>
        /// Writes the form into Account.
        /// </summary>
        protected void SetUpAccount()
        {
            Account = Account ?? new Account();
            Account.Name = CompanyName?.Value;
            // When no home centre is selected, the account keeps the one it had.
            Account.HomeLocationNumber = SelectedHomeCenter?.LocationNumber ?? Account.HomeLocationNumber;
            // The email is always replaced, even when the field is empty, using type id 1000.
            Account.EmailObject = new Email { EmailTypeId = 1000, EmailValue = Email?.Value };
            // A blank phone field keeps the account's phone. Otherwise the dialling code is put in
            // front of the number, so a code of "44" and a number of "123456" give "44123456".
            Account.PhoneObject = string.IsNullOrWhiteSpace(PhoneNumber?.Value)
                ? Account.PhoneObject
                : new Phone { PhoneTypeId = 1000, Number = $"{DialCodeCountry?.DialingCode}{PhoneNumber.Value}" };
            // The address is replaced as a whole. The state's name and id come from the selected
            // CountyStateProvince object, not from CountyStateProvinceField.
            Account.Address = new Address
            {
                AddressTypeId = 1000,
                Street1 = Address1?.Value,
                Street2 = Address2?.Value,
                Street3 = Address3?.Value,
                City = City?.Value,
                CountryIsoCode = Country?.Id,
                StateOrProvince = CountyStateProvince?.StateName,
                StateOrProvinceId = CountyStateProvince?.Id,
                ZipCode = ZipCode?.Value
            };

            var notVatRegistered = NotVatRegistered?.CurrentValue ?? false;
            // A new VAT number is added after the ones the account already has, so the latest one
            // is last.
            var vatNumbers = Account.VatNumbers?.ToList() ?? new List<string>();
            // A VAT number the account already has is not added twice. When the company is not VAT
            // registered, every VAT number is dropped.
            if (!notVatRegistered && !string.IsNullOrWhiteSpace(VatNumber?.Value) && !vatNumbers.Contains(VatNumber.Value))
            {
                vatNumbers.Add(VatNumber.Value);
            }

            Account.VatNumbers = notVatRegistered ? new List<string>() : vatNumbers;
            Account.Options = Account.Options ?? new Dictionary<string, object>();
            // This flag is read back by InitializeFields on the next edit.
            Account.Options["notVatRegistered"] = notVatRegistered;

            // Each entry prefers the selected lookup item and falls back to the field value.
            UpdateOrAddExtendedData("CustomerTypeId", SelectedCustomerType?.Id ?? CustomerType?.Value);
            UpdateOrAddExtendedData("BrandId", SelectedBrand?.Id ?? Brand?.Value);
            // The venture id comes from the home centre when it has one above 0; otherwise the
            // existing entry is written back unchanged. If there is no entry at all, one with a
            // null value is added.
            UpdateOrAddExtendedData("CorporateVentureId", SelectedHomeCenter != null && SelectedHomeCenter.CorpVentureId > 0 ? SelectedHomeCenter.CorpVentureId.ToString() : GetExtendedData("CorporateVentureId"));
            UpdateOrAddExtendedData("PricePlan", PricePlan?.Value);
            UpdateOrAddExtendedData("FiscalCode", FiscalCode?.Value);
            UpdateOrAddExtendedData("PECEmail", PecEmail?.Value);
            UpdateOrAddExtendedData("SDICode", SdiCode?.Value);
        }

        protected override Task SetIsBusy(bool busy)
        {
            // Both submit buttons depend on IsBusy, so they are re-queried on the main thread
            // after the base has changed the flag.
            return base.SetIsBusy(busy).ContinueWith(task => Device.BeginInvokeOnMainThread(() =>
            {
                SubmitCommand?.ChangeCanExecute();
                ConfirmationDialog?.SubmitCommand?.ChangeCanExecute();
            }));
        }

        private void InitializeFields(BreCompanyDetailsMetadata metadata)
        {
            CompanyName = metadata.CompanyName.ToValidatableProperty();
            // The name passed in from the customer picker wins over the account's name, which in
            // turn wins over the template's default.
            CompanyName.Value = !string.IsNullOrEmpty(CompanyNameParameter) ? CompanyNameParameter : Account.Name ?? CompanyName.Value;

            HomeCenter = metadata.HomeCenter.ToValidatableProperty();
            // The selected home centre wins over the account's centre, which in turn wins over the
            // template's default.
            HomeCenter.Value = SelectedHomeCenter?.LocationNumber ?? Account.HomeLocationNumber ?? HomeCenter.Value;

            Brand = metadata.Brand.ToValidatableProperty();
            Brand.Value = GetExtendedData("BrandId") ?? Brand.Value;
            // The backing field is set directly; the setter would only write back the id that
            // Brand already holds.
            _selectedBrand = Brands?.FirstOrDefault(b => b.Id == Brand.Value);
            OnPropertyChanged(nameof(SelectedBrand));

            CorporateVenture = metadata.CorporateVenture.ToValidatableProperty();
            // The corporate venture is read-only: its value comes from the home centre through
            // LoadCorporateVentureAsync.
            CorporateVenture.Rules.IsEditable = false;

            CustomerType = metadata.CustomerType.ToValidatableProperty();
            CustomerType.Value = GetExtendedData("CustomerTypeId") ?? CustomerType.Value;
            // Set through the backing field, so the setter's write-back and price plan update are
            // skipped. OverrideIsPricePlanEnabled runs once at the end, when PricePlan exists.
            _selectedCustomerType = CustomerTypes?.FirstOrDefault(c => c.Id == CustomerType.Value);
            OnPropertyChanged(nameof(SelectedCustomerType));

            PricePlan = metadata.PricePlan.ToValidatableProperty();
            PricePlan.Value = GetExtendedData("PricePlan") ?? PricePlan.Value;

            VatNumber = metadata.VatNumber.ToValidatableProperty();
            // Shows the account's last VAT number, which is the latest one, because SetUpAccount
            // appends new numbers at the end.
            VatNumber.Value = Account.VatNumbers?.LastOrDefault() ?? VatNumber.Value;
            NotVatRegistered = metadata.NotVatRegistered;
            // Only a stored bool is used; any other value leaves the template's default.
            if (Account.Options != null && Account.Options.TryGetValue("notVatRegistered", out var notVatRegistered) && notVatRegistered is bool isNotVatRegistered)
            {
                NotVatRegistered.CurrentValue = isNotVatRegistered;
            }

            // Runs only after both VatNumber and NotVatRegistered exist. If the company is not
            // registered, the VAT field becomes read-only, exempt from validation and empty.
            ApplyVatRegistration();

            ElectronicInvoicingDetails = metadata.ElectronicInvoicingDetails.ToValidatableProperty();
            // Shows the country's e-invoicing scheme name and is never typed in.
            ElectronicInvoicingDetails.Rules.IsEditable = false;
            FiscalCode = metadata.FiscalCode.ToValidatableProperty();
            FiscalCode.Value = GetExtendedData("FiscalCode") ?? FiscalCode.Value;
            PecEmail = metadata.PecEmail.ToValidatableProperty();
            PecEmail.Value = GetExtendedData("PECEmail") ?? PecEmail.Value;
            PecEmail.AddRule(new EmailValidationRule<string> { ValidationMessage = Translator.Translate("InvalidEmailMessage") });
            SdiCode = metadata.SdiCode.ToValidatableProperty();
            SdiCode.Value = GetExtendedData("SDICode") ?? SdiCode.Value;

            Email = metadata.Email.ToValidatableProperty();
            Email.Value = Account.EmailObject?.EmailValue ?? Account.Email ?? Email.Value;
            Email.AddRule(new EmailValidationRule<string> { ValidationMessage = Translator.Translate("InvalidEmailMessage") });

            DialCode = metadata.DialCode.ToValidatableProperty();
            PhoneNumber = metadata.PhoneNumber.ToValidatableProperty();
            var phone = Account.PhoneObject?.Number ?? Account.Phone;
            // The phone number is split by the longest matching dialling code. With the codes "1"
            // and "12" and the phone "12345", "12" wins and the number field shows "345". With no
            // match, the whole phone stays in the number field and DialCode keeps its default.
            _dialCodeCountry = Countries?.Where(c => !string.IsNullOrEmpty(c.DialingCode) && phone != null && phone.StartsWith(c.DialingCode))
                                         .OrderByDescending(c => c.DialingCode.Length)
                                         .FirstOrDefault();
            DialCode.Value = _dialCodeCountry?.Id ?? DialCode.Value;
            PhoneNumber.Value = phone == null ? PhoneNumber.Value : phone.Substring(_dialCodeCountry?.DialingCode?.Length ?? 0);
            // _dialCodeCountry is set directly, so the setter does not write the field twice; the
            // change is announced by hand here.
            OnPropertyChanged(nameof(DialCodeCountry));

            Address1 = metadata.Address1.ToValidatableProperty();
            Address1.Value = Account.Address?.Street1 ?? Address1.Value;
            Address2 = metadata.Address2.ToValidatableProperty();
            Address2.Value = Account.Address?.Street2 ?? Address2.Value;
            Address3 = metadata.Address3.ToValidatableProperty();
            Address3.Value = Account.Address?.Street3 ?? Address3.Value;
            City = metadata.City.ToValidatableProperty();
            City.Value = Account.Address?.City ?? City.Value;
            ZipCode = metadata.ZipCode.ToValidatableProperty();
            ZipCode.Value = Account.Address?.ZipCode ?? ZipCode.Value;
            CountyStateProvinceField = metadata.CountyStateProvince.ToValidatableProperty();
            // The saved state id has to be in the field before the country is set, because the
            // states load selects the state by this id.
            CountyStateProvinceField.Value = Account.Address?.StateOrProvinceId ?? CountyStateProvinceField.Value;

            CountryField = metadata.Country.ToValidatableProperty();
            // The account's country is used first, then the template's default, then the country
            // of the selected centre.
            var countryId = Account.Address?.CountryIsoCode ?? CountryField.Value ?? SelectedCentreLocation?.Address?.CountryIsoCode;
            var country = Countries?.FirstOrDefault(c => c.Id == countryId);
            if (country != null)
            {
                // Set through the setter, so it has to come after ZipCode,
                // CountyStateProvinceField and the e-invoicing fields exist; the required flags
                // and the load act on them. A country missing from the list is not selected.
                Country = country;
            }

            OverrideIsPricePlanEnabled();
            RefreshSubmit();
        }

        private async Task LoadLookupsAsync()
        {
            var countries = await ManagerService.GetCountries().ConfigureAwait(false);
            // Each list is sorted by name or description, and a null answer becomes an empty list,
            // so InitializeFields can always search them. Errors reach the caller's catch.
            Countries = countries?.OrderBy(c => c.Name).ToObservableCollection() ?? new ObservableCollection<Country>();

            var customerTypes = await ManagerService.GetCustomerTypes().ConfigureAwait(false);
            CustomerTypes = customerTypes?.Select(BribeTec.Common.Data.CustomerType.FromDto).OrderBy(c => c.Description).ToObservableCollection()
                            ?? new ObservableCollection<CustomerType>();

            var brands = await ManagerService.GetBrands().ConfigureAwait(false);
            Brands = brands?.OrderBy(b => b.Description).ToObservableCollection() ?? new ObservableCollection<BrandStaticReferenceDto>();
        }

        private async Task LoadCorporateVentureAsync(Location homeCenter)
        {
            // A centre with no venture id (0 or less) leaves the venture field as it is.
            if (homeCenter == null || homeCenter.CorpVentureId <= 0)
            {
                return;
            }

            try
            {
                var corporateVenture = await ManagerService.GetCorporateVentureById(homeCenter.CorpVentureId.ToString()).ConfigureAwait(false);
                if (CorporateVenture != null)
                {
                    CorporateVenture.Value = corporateVenture?.Description;
                }

                // A new company takes the default customer type of its venture until one is chosen.
                if (SelectedCustomerType == null && !string.IsNullOrEmpty(corporateVenture?.DefaultCustomerTypeId))
                {
                    SelectedCustomerType = CustomerTypes?.FirstOrDefault(c => c.Id == corporateVenture.DefaultCustomerTypeId);
                }
            }
            catch (Exception ex)
            {
                // Errors are only reported to telemetry; the form stays usable without the
                // venture.
                await TelemetryService.TrackError(ex);
            }
        }

        private void OnCountryChanged()
        {
            if (CountryField != null)
            {
                CountryField.Value = Country?.Id;
            }

            if (ZipCode != null)
            {
                // With no country, or no options, neither post code nor state is required.
                SetRequired(ZipCode, Country?.Options?.IsPostCodeMandatory ?? false);
            }

            if (CountyStateProvinceField != null)
            {
                SetRequired(CountyStateProvinceField, Country?.Options?.IsStateMandatory ?? false);
            }

            // Required flags change validity, so Submit is re-queried.
            RefreshSubmit();
        }

        /// <summary>
        /// Loads the states of the country and its e-invoicing rules: the e-invoicing fields are
        /// shown only for a country that has e-invoicing, and required where it is mandatory.
        /// </summary>
        private async Task LoadCountryDependentDataAsync(Country country)
        {
            if (country == null)
            {
                return;
            }

            try
            {
                var states = await ManagerService.GetCountyStateProvinces(country.Id).ConfigureAwait(false);
                CountyStateProvinces = states?.Select(BribeTec.Common.Data.CountyStateProvince.FromDto).ToObservableCollection()
                                       ?? new ObservableCollection<CountyStateProvince>();
                if (CountyStateProvinceField != null)
                {
                    // The state field is shown only for a country that has states.
                    CountyStateProvinceField.Rules.IsVisible = CountyStateProvinces.Any();
                }

                // The saved state is matched by the id already in the field. Setting the backing
                // field directly keeps that id in the field even when no state matches; the setter
                // would clear it.
                var selectedState = CountyStateProvinces.FirstOrDefault(s => s.Id == CountyStateProvinceField?.Value);
                _countyStateProvince = selectedState;
                OnPropertyChanged(nameof(CountyStateProvince));

                var eInvoicing = await ManagerService.GetElectronicInvoicingDetailsByCountry(country.Id).ConfigureAwait(false);
                var hasEInvoicing = eInvoicing != null;
                // Without e-invoicing the four fields are hidden and exempt from validation, so
                // empty or invalid values there cannot block Submit.
                foreach (var field in new[] { ElectronicInvoicingDetails, FiscalCode, PecEmail, SdiCode }.Where(f => f != null))
                {
                    field.Rules.IsVisible = hasEInvoicing;
                    field.BypassValidation = !hasEInvoicing;
                }

                if (ElectronicInvoicingDetails != null)
                {
                    ElectronicInvoicingDetails.Value = eInvoicing?.Name;
                }

                if (FiscalCode != null)
                {
                    // Of the e-invoicing fields, only the fiscal code becomes required, and only
                    // when the country's e-invoicing is mandatory.
                    SetRequired(FiscalCode, eInvoicing?.IsMandatory ?? false);
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }

            // Runs after a failed load too, so Submit reflects whatever was applied.
            RefreshSubmit();
        }

        private void SetRequired(ValidatableBreProperty<BreStringFieldProperty, string> field, bool isRequired)
        {
            field.Rules.IsRequired = isRequired;
            // Existing required rules are removed first, so switching countries several times
            // never stacks duplicate rules.
            field.Validations.RemoveAll(rule => rule is RequiredValidationRule<string>);
            if (isRequired)
            {
                // The message is built from the translated template and the field's display name.
                field.AddRule(new RequiredValidationRule<string> { ValidationMessage = string.Format(Translator.Translate("FieldIsRequiredLabel"), field.Rules.DisplayName) });
            }

            // Validated at once, so the field's state matches the new rule before the user touches
            // it.
            field.Validate();
        }

        private void ExecuteToggleNotVatRegistered()
        {
            // A missing or non-editable flag ignores the toggle.
            if (NotVatRegistered == null || !NotVatRegistered.IsEditable)
            {
                return;
            }

            // An unset flag counts as false, so the first toggle marks the company as not VAT
            // registered.
            NotVatRegistered.CurrentValue = !(NotVatRegistered.CurrentValue ?? false);
            ApplyVatRegistration();
            RefreshSubmit();
        }

        /// <summary>
        /// A company that is not VAT registered has no VAT number to give.
        /// </summary>
        private void ApplyVatRegistration()
        {
            if (VatNumber == null)
            {
                return;
            }

            var notVatRegistered = NotVatRegistered?.CurrentValue ?? false;
            VatNumber.Rules.IsEditable = !notVatRegistered;
            VatNumber.BypassValidation = notVatRegistered;
            if (notVatRegistered)
            {
                // The number is cleared; toggling back makes the field editable again, but empty.
                VatNumber.Value = null;
            }
        }

        private string GetExtendedData(string key) => Account?.ExtendedData?.FirstOrDefault(x => x.Key == key)?.Value;

        /// <summary>
        /// Moves the validity and value handlers from the old field to the new one, so a replaced
        /// field no longer re-queries Submit. The property name comes from the calling property.
        /// </summary>
        private void SetField(ref ValidatableBreProperty<BreStringFieldProperty, string> field, ValidatableBreProperty<BreStringFieldProperty, string> value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (field != null)
            {
                field.IsValidChanged -= Field_Changed;
                field.ValueChanged -= Field_ValueChanged;
            }

            SetProperty(ref field, value, propertyName: propertyName);

            if (field != null)
            {
                field.IsValidChanged += Field_Changed;
                field.ValueChanged += Field_ValueChanged;
            }

            RefreshSubmit();
        }

        private void Field_Changed(object sender, EventArgs e) => RefreshSubmit();

        private void Field_ValueChanged(object sender, string e) => RefreshSubmit();

        /// <summary>
        /// Can be reached from async continuations that run off the main thread, so the re-query is
        /// sent to the main thread.
        /// </summary>
        private void RefreshSubmit() => Device.BeginInvokeOnMainThread(() => SubmitCommand?.ChangeCanExecute());
    }
}
