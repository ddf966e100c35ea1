/*
 * Builds a change of the number of occupants on a booking and sends it as a CRM service request.
 * The base class hands the template metadata to InitializeAsync, which wraps each field as a
 * validatable property, adds a positive-number rule to the booking reference and hooks every
 * field's ValueChanged so Continue is re-evaluated while the user types. On submit,
 * ExecuteSubmitCommandAsync marks the page on top busy and closes the confirmation dialog. It then
 * packs the fields into CrmXmlContent, sends the request with the file in _document when one was
 * picked, and reports the result. The busy flag is cleared in finally, whatever the outcome.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company
{
    /// <summary>
    /// Company log task that asks for a change of the number of occupants on a booking from an
    /// effective date. The fields and their rules come from the "NumberOfOccupants" template; an
    /// optional file can be attached; the task is sent as a CRM service request.
    /// </summary>
    public class NumberOfOccupantsViewModel : LogTaskBaseViewModel<BreNumberOfOccupantsMetadata>
    {
        /// <summary>
        /// CRM classification of the request: the booking-correction category (1008) with its own
        /// sub-category, from the app (1016) through CRM (1008) like the other company tasks.
        /// </summary>
        private const string _crmCategory = "1008";
        private const string _crmSubcategory = "1110";
        private const string _crmSource = "1016";
        private const string _crmSubsource = "1008";

        /// <summary>
        /// These fields stay null until InitializeAsync runs, which is why every read below uses ?.
        /// and CanExecuteContinue counts a null field as invalid.
        /// </summary>
        private ValidatableBreProperty<BreStringFieldProperty, string> _titanBookingReference;
        private ValidatableBreProperty<BreIntFieldProperty, int?> _numberOfOccupants;
        private ValidatableBreProperty<BreDateTimeFieldProperty, DateTime?> _effectiveDate;

        public NumberOfOccupantsViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            IFormatSourceFactory formatSourceFactory,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IBreMetadataFactory breMetadataFactory)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService, breMetadataFactory, formatSourceFactory)
        {
            Title = Translator.Translate("NumberOfOccupants");
            Category = CategoryType.Company;
            // _confirmationDialog comes from the base class; only its text is set here, and the
            // same dialog is closed by PopDialog on submit.
            _confirmationDialog.Description = Translator.Translate("ConfirmNumberOfOccupants");
        }

        public override TelemetryEventId FileUploadTelemetryId => TelemetryEventId.NumberOfOccupantsFileUpload;

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.NumberOfOccupants;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.LogTypeCompany;

        public ValidatableBreProperty<BreStringFieldProperty, string> TitanBookingReference
        {
            get => _titanBookingReference;
            set
            {
                // SetProperty returns true only when a different object is assigned, so this
                // catches the field being replaced; edits inside the field are caught by the
                // ValueChanged handlers added in InitializeAsync.
                if (SetProperty(ref _titanBookingReference, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        public ValidatableBreProperty<BreIntFieldProperty, int?> NumberOfOccupants
        {
            get => _numberOfOccupants;
            set
            {
                if (SetProperty(ref _numberOfOccupants, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        public ValidatableBreProperty<BreDateTimeFieldProperty, DateTime?> EffectiveDate
        {
            get => _effectiveDate;
            set
            {
                if (SetProperty(ref _effectiveDate, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// All four fields must exist and pass their rules; before the template is loaded they
        /// are null and Continue stays disabled.
        /// </summary>
        protected override bool CanExecuteContinue =>
            !IsBusy
            && (TitanBookingReference?.PeekIsValid() ?? false)
            && (NumberOfOccupants?.PeekIsValid() ?? false)
            && (EffectiveDate?.PeekIsValid() ?? false)
            && (Description?.PeekIsValid() ?? false);

        /// <summary>
        /// Builds one unformatted line, e.g.
        /// &lt;root&gt;&lt;accounts&gt;&lt;item&gt;&lt;saleDetails&gt;&lt;item&gt;&lt;saleId&gt;123&lt;/saleId&gt;&lt;numberOfOccupants&gt;4&lt;/numberOfOccupants&gt;&lt;effectiveDate&gt;…&lt;/effectiveDate&gt;&lt;/item&gt;&lt;/saleDetails&gt;&lt;/item&gt;&lt;/accounts&gt;&lt;description&gt;…&lt;/description&gt;&lt;/root&gt;;
        /// a null value gives an empty element such as &lt;saleId /&gt;, and the date uses the
        /// YearMonthDate format.
        /// </summary>
        private string CrmXmlContent =>
            new XDocument(
                new XElement("root",
                    new XElement("accounts",
                        new XElement("item",
                            new XElement("saleDetails",
                                new XElement("item",
                                    new XElement("saleId", TitanBookingReference?.Value),
                                    new XElement("numberOfOccupants", NumberOfOccupants?.Value),
                                    new XElement("effectiveDate", EffectiveDate?.Value?.ToString(_dateTimeFormatSource.GetFormat("YearMonthDate"))))))),
                    new XElement("description", Description?.Value)))
            .ToString(SaveOptions.DisableFormatting);

        /// <summary>
        /// Runs once the template metadata is loaded; the page is busy meanwhile, which also keeps
        /// Continue disabled through CanExecuteContinue.
        /// </summary>
        protected override async Task InitializeAsync(BreNumberOfOccupantsMetadata breMetadata)
        {
            await SetIsBusy(true).ConfigureAwait(false);

            // Each field takes the rules its metadata carries; the reference then gets one more
            // rule on top of them.
            TitanBookingReference = breMetadata.TitanBookingReference.ToValidatableProperty();
            // The booking reference is a Titan sale number, so only a positive number is accepted.
            TitanBookingReference.AddRule(new PositiveNumericValidationRule<string> { ValidationMessage = Translator.Translate("PositiveNumberMessage") });
            NumberOfOccupants = breMetadata.NumberOfOccupants.ToValidatableProperty();
            // The date field needs the date format source to read and show its value.
            EffectiveDate = breMetadata.EffectiveDate.ToValidatableProperty(_dateTimeFormatSource);
            Description = breMetadata.Description.ToValidatableProperty();

            // The property setters only react when a whole field is replaced, so these handlers
            // are what re-enable Continue as values are typed.
            TitanBookingReference.ValueChanged += (_, __) => ContinueCommand?.ChangeCanExecute();
            NumberOfOccupants.ValueChanged += (_, __) => ContinueCommand?.ChangeCanExecute();
            EffectiveDate.ValueChanged += (_, __) => ContinueCommand?.ChangeCanExecute();
            Description.ValueChanged += (_, __) => ContinueCommand?.ChangeCanExecute();

            await SetIsBusy(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs after the user accepts the confirmation dialog.
        /// </summary>
        protected override async Task ExecuteSubmitCommandAsync()
        {
            try
            {
                // The file page is on top while the confirmation is shown, so it carries the busy
                // state until the request is answered.
                if (NavigationService.CurrentViewModel is ISetMeBusy busyViewModel)
                {
                    await busyViewModel.SetMeBusy(true).ConfigureAwait(false);
                }

                // The dialog is closed before the request is sent, so the busy state shows on the
                // file page underneath while the call is running.
                await NavigationService.PopDialog().ConfigureAwait(false);

                // CreateDate is today's date in the same YearMonthDate format as the effective
                // date. The description and type name are fixed English text, so they do not
                // follow the app's language.
                var serviceRequest = new ServiceRequest
                {
                    Description = "Number of occupants",
                    RequesterEmail = ManagerService.User?.Email,
                    LocationNumber = Context?.LocationNumber,
                    ServiceRequestTypeName = "Number of occupants",
                    ServiceRequestSource = "CRM",
                    CreateDate = DateTime.Now.ToString(_dateTimeFormatSource.GetFormat("YearMonthDate")),
                    AccountId = Context?.SelectedAccount?.Id,
                    CategoryId = _crmCategory,
                    SubCategoryId = _crmSubcategory,
                    Source = _crmSource,
                    SubSource = _crmSubsource,
                    Type = "1",
                    XmlContent = CrmXmlContent
                };

                // The service request always goes first; the picked file, if any, follows it as a
                // second item.
                var requestData = new List<object> { serviceRequest };

                if (_document?.FileValue?.Value?.SingleFile != null)
                {
                    requestData.Add(_document.FileValue.Value.SingleFile);
                }

                // A false result means the server refused the request; it takes the error path
                // without throwing.
                var result = await ManagerService.CreateCrmServiceRequest(requestData).ConfigureAwait(false);

                if (!result)
                {
                    // The failure is tracked as an exception carrying the translated error text,
                    // so it is logged in the user's language.
                    Telemetry.TrackError(new Exception(Translator.Translate("NumberOfOccupantsErrorMessage")));
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("NumberOfOccupantsErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }

                // The success event carries the booking reference, so the request can be traced to
                // its booking.
                TelemetryService.TrackActionEvent(new LogTaskSubmitTicketWithReferenceTelemetryAction(serviceRequest.ServiceRequestTypeName, TitanBookingReference?.Value, TelemetryEventId));

                // The file event is tracked only when a file was actually sent with the request.
                if (_document?.FileValue?.Value?.SingleFile != null)
                {
                    TelemetryService.TrackActionEvent(new LogTaskAddFileTelemetryAction(_document?.Description, TelemetryEventId));
                }

                await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("NumberOfOccupantsSuccessMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                // Goes back to the category list, leaving both the file page and the task page.
                await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any failure lands here, including one from the success dialog or the navigation
                // after the request was sent, so the user may see an error although the request
                // was created.
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("NumberOfOccupantsErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // The top page is looked up again rather than reused, so busy is cleared on
                // whichever page implementing ISetMeBusy is on top now.
                if (NavigationService.CurrentViewModel is ISetMeBusy busyViewModel)
                {
                    await busyViewModel.SetMeBusy(false).ConfigureAwait(false);
                }
            }
        }
    }
}
