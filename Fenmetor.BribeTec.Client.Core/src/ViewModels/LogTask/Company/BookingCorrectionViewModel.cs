/*
 * Runs a booking-correction form. On initialization it turns business-rule metadata into
 * validatable fields for the booking reference, description and reason, and every edit to those
 * fields re-checks whether Continue can run. Choosing a reason from the list copies its name into
 * the reason field and then into the description. Submitting builds a CRM service request whose
 * XML body holds the booking reference and description, adds any attached file, and sends both
 * through the API service. A dialog reports the outcome, and the current view model's busy flag is
 * raised for the whole submission and lowered in the finally block however it ends.
 */
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.LogTask;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company
{
    public class BookingCorrectionViewModel : LogTaskBaseViewModel<BreBookingCorrectionMetadata>
    {
        /// <summary>
        /// These four identifiers are sent unchanged as CategoryId, SubCategoryId, Source and
        /// SubSource in every request this class builds.
        /// </summary>
        private const string _crmCategory = "1008";
        private const string _crmSubcategory = "1108";
        private const string _crmSource = "1016";
        private const string _crmSubsource = "1008";

        private ValidatableBreProperty<BreStringFieldProperty, string> _titanBookingReference;
        private ValidatableBreProperty<BreStringFieldProperty, string> _reason;
        /// <summary>
        /// The list of choices for the reason picker, filled from metadata in InitializeAsync.
        /// </summary>
        private IEnumerable<Reason> _reasons;
        private Reason _selectedReason;

        public BookingCorrectionViewModel(
            INavigationService navigationService,
            Client.Services.INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IBreMetadataFactory breMetadataFactory,
            IFormatSourceFactory formatSourceFactory)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService, breMetadataFactory, formatSourceFactory)
        {
            Title = Translator.Translate(nameof(AppResources.BookingCorrection));
            Category = CategoryType.Company;

            // The confirmation dialog comes from the base class, and its text is set once for each
            // instance.
            _confirmationDialog.Description = Translator.Translate(nameof(AppResources.ConfirmBookingCorrection));
        }

        public override TelemetryEventId FileUploadTelemetryId => TelemetryEventId.LogTaskBookingCorrectionAddFileAction;

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.LogTaskBookingCorrectionSubmitAction;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.LogTaskBookingCorrectionSelect;

        public ValidatableBreProperty<BreStringFieldProperty, string> TitanBookingReference
        {
            get => _titanBookingReference;
            set => SetProperty(ref _titanBookingReference, value);
        }

        public Reason SelectedReason
        {
            get => _selectedReason;
            set
            {
                // Only a real change of selection runs the copy, and a null selection leaves both
                // fields as they were. Reason.Value is assigned first, so Description gets the new
                // name: selecting a reason named "Wrong date" sets both fields to "Wrong date".
                // This relies on InitializeAsync having already created Reason and Description.
                if (SetProperty(ref _selectedReason, value))
                {
                    if (value != null)
                    {
                        Reason.Value = _selectedReason.Name;
                        Description.Value = _reason.Value;
                    }
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> Reason
        {
            get => _reason;
            set => SetProperty(ref _reason, value);
        }

        public IEnumerable<Reason> Reasons
        {
            get => _reasons;
            set => SetProperty(ref _reasons, value);
        }

        /// <summary>
        /// Continue needs the view to be idle and all three fields valid. Before InitializeAsync
        /// the fields are null, and the ?? false makes them count as invalid.
        /// </summary>
        protected override bool CanExecuteContinue =>
            !IsBusy
            && (TitanBookingReference?.PeekIsValid() ?? false)
            && (Description?.PeekIsValid() ?? false)
            && (Reason?.PeekIsValid() ?? false);

        /// <summary>
        /// The XML is rebuilt on every read and written as one line. For example, reference "12345"
        /// and description "Wrong date" give
        /// &lt;root&gt;&lt;accounts&gt;&lt;item&gt;&lt;saleDetails&gt;&lt;item&gt;&lt;saleId&gt;12345&lt;/saleId&gt;&lt;/item&gt;&lt;/saleDetails&gt;&lt;/item&gt;&lt;/accounts&gt;&lt;description&gt;Wrong
        /// date&lt;/description&gt;&lt;/root&gt;. A null value produces an empty element, such as
        /// &lt;saleId /&gt;.
        /// </summary>
        private string CrmXmlContent =>
            new XDocument(
                new XElement("root",
                    new XElement("accounts",
                        new XElement("item",
                            new XElement("saleDetails",
                                new XElement("item",
                                    new XElement("saleId",
                                        TitanBookingReference?.Value)))),
                    new XElement("description",
                        Description?.Value))))
            .ToString(SaveOptions.DisableFormatting);

        protected override async Task InitializeAsync(BreBookingCorrectionMetadata breMetadata)
        {
            await SetIsBusy(true).ConfigureAwait(false);

            TitanBookingReference = breMetadata.TitanBookingReference.ToValidatableProperty();
            // Only the booking reference gets an extra rule here, requiring a positive number. The
            // description and reason keep whatever ToValidatableProperty gives them.
            TitanBookingReference.AddRule(new PositiveNumericValidationRule<string> { ValidationMessage = Translator.Translate(AppResources.PositiveNumberMessage) });

            Description = breMetadata.Description.ToValidatableProperty();

            Reason = breMetadata.Reason.ToValidatableProperty();
            Reasons = breMetadata.Reasons;

            // These handlers are attached to the property instances created above, so Continue's
            // enabled state follows each edit. If a property is replaced later, the new instance
            // does not get its handler. ContinueCommand may not exist yet, which is why the ?.
            // operator is used.
            TitanBookingReference.ValueChanged += (_, __) => ContinueCommand?.ChangeCanExecute();
            Description.ValueChanged += (_, __) => ContinueCommand?.ChangeCanExecute();
            Reason.ValueChanged += (_, __) => ContinueCommand?.ChangeCanExecute();

            await SetIsBusy(false).ConfigureAwait(false);
        }

        protected override async Task ExecuteSubmitCommandAsync()
        {
            try
            {
                // The busy flag goes on whichever view model is current at this moment, before the
                // dialog is popped.
                if (NavigationService.CurrentViewModel is ISetMeBusy busyViewModel)
                {
                    await busyViewModel.SetMeBusy(true).ConfigureAwait(false);
                }

                await NavigationService.PopDialog().ConfigureAwait(false);

                // CreateDate uses local time in the "YearMonthDate" format from the date format
                // source. The location and account come from Context, and either may be null.
                var serviceRequest = new ServiceRequest
                {
                    Description = "Booking correction",
                    RequesterEmail = ManagerService.User?.Email,
                    LocationNumber = Context?.LocationNumber,
                    ServiceRequestTypeName = "Booking correction",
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

                // The list passed to the API holds the request first and the attached file, if
                // there is one, second.
                var requestData = new List<object>() { serviceRequest };

                if (_document?.FileValue?.Value?.SingleFile != null)
                {
                    requestData.Add(_document.FileValue.Value.SingleFile);
                }

                var result = await ManagerService.CreateCrmServiceRequest(requestData).ConfigureAwait(false);

                // A false result is tracked as an error and shown to the user, and the method
                // returns without navigating, so the form stays open. The finally block still
                // clears the busy flag.
                if (!result)
                {
                    Telemetry.TrackError(
                        new Exception(AppResources.BookingCorrectionErrorMessage));

                    await DialogService.DisplayMessage(
                        Translator.Translate(nameof(AppResources.ErrorLabel)),
                        Translator.Translate(nameof(AppResources.BookingCorrectionErrorMessage)),
                        Translator.Translate(nameof(AppResources.Ok))).ConfigureAwait(false);

                    return;
                }

                // Submission telemetry is sent only after success. The file event is sent only
                // when a file was attached.
                TelemetryService.TrackActionEvent(
                    new LogTaskSubmitTicketWithReferenceTelemetryAction(serviceRequest.ServiceRequestTypeName, TitanBookingReference?.Value, TelemetryEventId));

                if (_document?.FileValue?.Value?.SingleFile != null)
                {
                    TelemetryService.TrackActionEvent(new LogTaskAddFileTelemetryAction(_document?.Description, TelemetryEventId));
                }

                await DialogService.DisplayMessage(
                    Translator.Translate(nameof(AppResources.Success)),
                    Translator.Translate(nameof(AppResources.BookingCorrectionSuccessMessage)),
                    Translator.Translate(nameof(AppResources.Ok))).ConfigureAwait(false);

                // On success the form is left by navigating back to CategoryViewModel.
                await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // An exception from any step, including popping the dialog or sending the request,
                // shows the same error message as a false result.
                Telemetry.TrackError(ex);

                await DialogService.DisplayMessage(
                    Translator.Translate(nameof(AppResources.ErrorLabel)),
                    Translator.Translate(nameof(AppResources.BookingCorrectionErrorMessage)),
                    Translator.Translate(nameof(AppResources.Ok))).ConfigureAwait(false);
            }
            finally
            {
                // The current view model is looked up again here. After a successful navigation
                // back, the flag is cleared on the view model now showing.
                if (NavigationService.CurrentViewModel is ISetMeBusy busyViewModel)
                {
                    await busyViewModel.SetMeBusy(false).ConfigureAwait(false);
                }
            }
        }
    }
}
