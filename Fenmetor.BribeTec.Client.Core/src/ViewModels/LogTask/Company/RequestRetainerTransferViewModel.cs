/*
 * Backs the retainer-transfer request form, which collects an email, a description and a reason.
 * InitializeAsync turns the business-rule metadata into validatable properties and hooks Email and
 * Description changes to re-evaluate Continue. Continue is enabled only when all three properties
 * validate and the view is not busy. After confirmation, ExecuteSubmitCommandAsync closes the
 * dialog, builds a CRM service request with fixed classification ids and an XML payload, and sends
 * it with an optional attached file. It then reports success or failure and, on success, navigates
 * back to the category screen.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company
{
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
    using Fenmetor.BribeTec.Common.TelemetryEvents;
    using Fenmetor.BribeTec.Common.Util.FormatSource;
    using Fenmetor.BribeTec.Diagnostics;
    using Fenmetor.BribeTec.Diagnostics.Events;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    public class RequestRetainerTransferViewModel : LogTaskBaseViewModel<BreRequestRetainerTransferMetadata>
    {
        /// <summary>
        /// These four classification ids are copied unchanged into every ServiceRequest built by
        /// ExecuteSubmitCommandAsync.
        /// </summary>
        private const string _crmCategory = "1006";
        private const string _crmSource = "1016";
        private const string _crmSubcategory = "1102";
        private const string _crmSubsource = "1008";
        private ValidatableBreProperty<BreStringFieldProperty, string> _email;
        private ObservableCollection<Reason> _reasons;
        private ValidatableBreProperty<BreStringFieldProperty, string> _reason;
        private Reason _selectedReason;

        public RequestRetainerTransferViewModel(
            INavigationService navigationService,
            Fenmetor.BribeTec.Client.Services.INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            IFormatSourceFactory formatSourceFactory,
            Fenmetor.BribeTec.Common.Telemetry.ITelemetryService telemetryService,
            IDialogService dialogService,
            Fenmetor.BribeTec.Common.BusinessRuleEngine.IBreMetadataFactory breMetadataFactory)
            : base(
                navigationService,
                navigationStore,
                managerService,
                toastMessageHelper,
                translator,
                telemetryService,
                dialogService,
                breMetadataFactory,
                formatSourceFactory)
        {
            // The confirmation dialog text is set here, before any submit, so the dialog already
            // shows it when Continue opens it.
            Title = translator.Translate("RequestRetainerTransfer");
            Category = CategoryType.AccountManagement;
            _confirmationDialog.Description = translator.Translate("ConfirmRetainerTransfer");
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public ObservableCollection<Reason> Reasons
        {
            get => _reasons;
            set => SetProperty(ref _reasons, value);
        }

        public Reason SelectedReason
        {
            get => _selectedReason;
            set
            {
                // Only a changed, non-null selection is copied. Clearing the selection leaves
                // Reason and Description as they were. This relies on InitializeAsync having
                // created Reason and Description first.
                if (SetProperty(ref _selectedReason, value) && value != null)
                {
                    Reason.Value = _selectedReason.Name;
                    // Description is overwritten with whatever Reason now holds, so any
                    // description typed earlier is replaced by the reason name.
                    this.Description.Value = _reason.Value;
                }
            }
        }

        public ValidatableBreProperty<BreStringFieldProperty, string> Reason
        {
            get => _reason;
            set => SetProperty(ref _reason, value);
        }

        public override TelemetryEventId FileUploadTelemetryId => TelemetryEventId.SubmitRetainerTransferRequestFileUploadTapped;

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.SubmitRetainerTransferRequestSubmitTapped;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.PersonalInfoLogTask;

        /// <summary>
        /// Each check compares against true, so a null property counts as invalid and Continue
        /// stays disabled until InitializeAsync has run. Only Email and Description changes trigger
        /// re-evaluation.
        /// </summary>
        protected override bool CanExecuteContinue
            => !IsBusy
                && Email?.PeekIsValid() == true
                && Description?.PeekIsValid() == true
                && Reason?.PeekIsValid() == true;

        private string CrmXmlContent
        {
            get
            {
                // Builds a single unindented line. For example, a description of "Moved" gives a
                // description element containing "Moved". A null value yields an empty element.
                // The reason is not a separate element; it reaches the payload only through
                // Description.
                var xml = new XDocument(
                    new XElement(
                        "root",
                        new XElement("email", Email?.Value),
                        new XElement("description", Description?.Value)));

                return xml.ToString(SaveOptions.DisableFormatting);
            }
        }

        protected override async Task ExecuteSubmitCommandAsync()
        {
            try
            {
                // Marks the screen under the dialog busy for the whole submit. The finally block
                // reads CurrentViewModel again after navigation, which may then be a different
                // instance.
                if (NavigationService.CurrentViewModel is ISetMeBusy currentViewModel)
                {
                    await currentViewModel.SetMeBusy(true).ConfigureAwait(false);
                }

                await this.NavigationService.PopDialog().ConfigureAwait(false);

                // If the format source is null, ToString receives null and falls back to the
                // default date-time format.
                var cr = new ServiceRequest
                {
                    Description = "Retainers/Retainer Transfer Request",
                    RequesterEmail = ManagerService.User?.Email,
                    LocationNumber = Context?.LocationNumber,
                    ServiceRequestTypeName = "Retainers/Retainer Transfer Request",
                    ServiceRequestSource = "CRM",
                    CreateDate = DateTime.Now
                        .ToString(_dateTimeFormatSource?.GetFormat("YearMonthDate")),
                    AccountId = Context?.SelectedAccount?.Id,
                    CategoryId = _crmCategory,
                    SubCategoryId = _crmSubcategory,
                    Source = _crmSource,
                    SubSource = _crmSubsource,
                    Type = "1",
                    XmlContent = CrmXmlContent,
                };

                // The service request always goes first; the uploaded file, when present, is
                // appended as the second item.
                var requestData = new List<object> { cr };
                if (_document?.FileValue?.Value?.SingleFile != null)
                {
                    requestData.Add(_document.FileValue.Value.SingleFile);
                }

                // A false result goes down the same error path as an exception: it shows the error
                // message and returns without navigating. The finally block still clears busy.
                bool result = await ManagerService.CreateCrmServiceRequest(requestData).ConfigureAwait(false);
                if (!result)
                {
                    Telemetry.TrackError(new Exception(AppResources.RequestRetainerTransferErrorMessage));
                    await DialogService
                        .DisplayMessage(
                            Translator.Translate("ErrorLabel"),
                            Translator.Translate("RequestRetainerTransferErrorMessage"),
                            Translator.Translate("Ok"))
                        .ConfigureAwait(false);

                    return;
                }

                // Submit telemetry is sent only after a successful call. File telemetry is added
                // only when a file was attached.
                TelemetryService.TrackActionEvent(new LogTaskSubmitTicketTelemetryAction(cr?.ServiceRequestTypeName, TelemetryEventId));

                if (_document?.FileValue?.Value?.SingleFile != null)
                {
                    TelemetryService.TrackActionEvent(new LogTaskAddFileTelemetryAction(_document?.Description, TelemetryEventId));
                }

                await DialogService
                        .DisplayMessage(
                            Translator.Translate("Success"),
                            Translator.Translate("RequestRetainerTransferSuccessMessage"),
                            Translator.Translate("Ok"))
                        .ConfigureAwait(false);

                await this.NavigationService.NavigateBackTo<Core.Navigation.CategoryViewModel>().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any exception in the sequence, including from the navigation calls, is logged
                // and shown as the same error message, and is not rethrown.
                Telemetry.TrackError(ex);
                await DialogService
                        .DisplayMessage(
                            this.Translator.Translate("ErrorLabel"),
                            this.Translator.Translate("RequestRetainerTransferErrorMessage"),
                            this.Translator.Translate("Ok"))
                        .ConfigureAwait(false);
            }
            finally
            {
                if (NavigationService.CurrentViewModel is ISetMeBusy currentViewModel)
                {
                    await currentViewModel.SetMeBusy(false).ConfigureAwait(false);
                }
            }
        }

        protected override async Task InitializeAsync(BreRequestRetainerTransferMetadata breMetadata)
        {
            // There is no try/finally here, so an exception while building the properties leaves
            // the busy flag set.
            await SetIsBusy(true).ConfigureAwait(false);
            Email = breMetadata.Email.ToValidatableProperty();
            // Email is the only property given an extra rule here; the others keep whatever rules
            // the metadata conversion gives them.
            Email.AddRule(new EmailValidationRule<string>
                       {
                           ValidationMessage = Translator.Translate("EmailInvalidMessage")
                       });

            Description = breMetadata.Description.ToValidatableProperty();

            // Reasons stays null when the metadata carries no reasons, so the reason picker then
            // has no items.
            Reasons = breMetadata.Reasons?.ToObservableCollection();

            Reason = breMetadata.Reason.ToValidatableProperty();
            // Reason has no handler here, so changing only the reason does not re-evaluate
            // Continue on its own.
            Email.ValueChanged += (sender, e) => this.ContinueCommand?.ChangeCanExecute();
            Description.ValueChanged += (sender, e) => this.ContinueCommand?.ChangeCanExecute();

            await SetIsBusy(false).ConfigureAwait(false);
        }
    }
}
