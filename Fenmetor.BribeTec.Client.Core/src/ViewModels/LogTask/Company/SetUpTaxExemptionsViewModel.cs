/*
 * Collects a free-text description and an optional file for a tax-exemption setup and sends them
 * as one CRM service request. InitializeAsync builds the Description property from the rule
 * metadata and ties its changes to Continue's enablement. ExecuteSubmitCommandAsync closes the
 * confirmation dialog, builds a ServiceRequest from fixed CRM codes, the user and context, and the
 * XML from CrmXmlContent, then sends it with the inherited _document's file. It reports the
 * outcome by telemetry and dialog, and returns to the category list on success.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company
{
    using System;
    using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata;
    using Fenmetor.BribeTec.Client.Resources;
    using Fenmetor.BribeTec.Common;
    using Fenmetor.BribeTec.Common.BusinessRuleEngine;
    using Fenmetor.BribeTec.Common.Data;
    using Fenmetor.BribeTec.Common.Data.Service;
    using Fenmetor.BribeTec.Common.Helpers;
    using Fenmetor.BribeTec.Common.Services;
    using Fenmetor.BribeTec.Common.TelemetryEvents;
    using Fenmetor.BribeTec.Common.Util.FormatSource;
    using Fenmetor.BribeTec.Diagnostics;
    using Fenmetor.BribeTec.Diagnostics.Events;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Xml.Linq;

    /// <summary>
    /// Form for setting up tax exemptions; only a description and an optional file are collected.
    /// </summary>
    public class SetUpTaxExemptionsViewModel
        : LogTaskBaseViewModel<BreSetupTaxExemptionsMetadata>
    {
        /// <summary>
        /// The four CRM codes are sent verbatim as the category, source, subcategory and subsource
        /// of the request.
        /// </summary>
        private const string _crmCategory = "1008";
        /// <summary>
        /// _crmSource and _crmSubsource carry the same values as in the retainer transfer form;
        /// only the category and subcategory differ.
        /// </summary>
        private const string _crmSource = "1016";
        private const string _crmSubcategory = "1064";
        private const string _crmSubsource = "1008";

        /// <summary>
        /// Dependencies are forwarded to the base constructor in a different order than received,
        /// with formatSourceFactory passed last.
        /// </summary>
        public SetUpTaxExemptionsViewModel(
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
            Title = translator.Translate("SetUpTaxExemptions");
            // This places the form under account management, the same category as the retainer
            // transfer request.
            Category = CategoryType.AccountManagement;
            // Sets the prompt shown for the optional upload.
            _fileUploadDescription = translator.Translate("SetupTaxExemptionsFileDescription");
            // This is the text of the dialog that ExecuteSubmitCommandAsync closes before it sends
            // anything.
            _confirmationDialog.Description = translator.Translate("ConfirmSetUpTaxExemption");
        }

        /// <summary>
        /// FileUploadTelemetryId is kept separate from TelemetryEventId, which
        /// ExecuteSubmitCommandAsync passes to both the submit and the add-file actions.
        /// </summary>
        public override TelemetryEventId FileUploadTelemetryId => TelemetryEventId.SetupTaxExemptionsFileUploadTapped;

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.SetupTaxExemptionsSubmitTapped;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.PersonalInfoLogTask;

        /// <summary>
        /// Continue depends only on the description, because there are no other fields.
        /// </summary>
        protected override bool CanExecuteContinue => !IsBusy && Description?.PeekIsValid() == true;

        /// <summary>
        /// Produces a single-line payload such as
        /// &lt;root&gt;&lt;description&gt;text&lt;/description&gt;&lt;/root&gt;.
        /// </summary>
        private string CrmXmlContent
        {
            get
            {
                // A null Description value produces an empty description element rather than an
                // exception, and XElement escapes markup characters in the text.
                var xml = new XDocument(
                    new XElement(
                        "root",
                        new XElement("description", Description?.Value)));

                return xml.ToString(SaveOptions.DisableFormatting);
            }
        }

        protected override async Task InitializeAsync(BreSetupTaxExemptionsMetadata breMetadata)
        {
            // The busy flag brackets only the property setup and is cleared once the handler is
            // attached.
            await SetIsBusy(true).ConfigureAwait(false);
            // Continue re-evaluates whenever the description changes.
            Description = breMetadata.Description.ToValidatableProperty();
            // The handler is attached after the assignment, so it belongs to the newly built
            // property; the null-conditional skips the refresh while ContinueCommand does not
            // exist yet.
            Description.ValueChanged += (sender, e) => this.ContinueCommand?.ChangeCanExecute();
            await SetIsBusy(false).ConfigureAwait(false);
        }

        /// <summary>
        /// Same flow as the other account forms: mark busy, close the confirmation, submit, report,
        /// and always clear busy in finally.
        /// </summary>
        protected override async Task ExecuteSubmitCommandAsync()
        {
            try
            {
                // Busy is set on whatever view model is current at this moment, which is read
                // again in finally.
                if (NavigationService.CurrentViewModel is ISetMeBusy currentViewModel)
                {
                    await currentViewModel.SetMeBusy(true).ConfigureAwait(false);
                }

                // Every failure after this point is shown with the confirmation dialog already
                // closed.
                await this.NavigationService.PopDialog().ConfigureAwait(false);

                // The creation date uses the local clock in the "YearMonthDate" format.
                var serviceRequest = new ServiceRequest
                {
                    Description = "Update Account/Tax Exemption Setup",
                    RequesterEmail = ManagerService.User?.Email,
                    LocationNumber = Context?.LocationNumber,
                    ServiceRequestTypeName = "Update Account/Tax Exemption Setup",
                    ServiceRequestSource = "CRM",
                    CreateDate = DateTime.Now
                        .ToString(_dateTimeFormatSource.GetFormat("YearMonthDate")),
                    AccountId = Context?.SelectedAccount?.Id,
                    CategoryId = _crmCategory,
                    SubCategoryId = _crmSubcategory,
                    Source = _crmSource,
                    SubSource = _crmSubsource,
                    Type = "1",
                    XmlContent = CrmXmlContent,
                };

                // The service request always comes first, and the optional file follows it.
                var requestData = new List<object> { serviceRequest };
                // The same null chain is checked again at the add-file telemetry, so the file is
                // attached and tracked under one condition.
                if (_document?.FileValue?.Value?.SingleFile != null)
                {
                    requestData.Add(_document.FileValue.Value.SingleFile);
                }

                // The list holds the service request first and the file second, when there is one.
                bool result = await ManagerService.CreateCrmServiceRequest(requestData).ConfigureAwait(false);
                // A false result shows the error and returns early without success telemetry; the
                // form stays open.
                if (!result)
                {
                    // The tracked error uses the raw AppResources text, while the dialog below
                    // uses the translated key of the same name.
                    Telemetry.TrackError(new Exception(AppResources.SetUpTaxExemptionErrorMessage));
                    await DialogService
                        .DisplayMessage(
                            Translator.Translate("ErrorLabel"),
                            Translator.Translate("SetUpTaxExemptionErrorMessage"),
                            Translator.Translate("Ok"))
                        .ConfigureAwait(false);

                    return;
                }

                // Submit telemetry records the request type name under this form's submit event
                // id.
                TelemetryService.TrackActionEvent(new LogTaskSubmitTicketTelemetryAction(serviceRequest.ServiceRequestTypeName, TelemetryEventId));

                if (_document?.FileValue?.Value?.SingleFile != null)
                {
                    TelemetryService.TrackActionEvent(new LogTaskAddFileTelemetryAction(_document?.Description, TelemetryEventId));
                }

                await DialogService
                        .DisplayMessage(
                            Translator.Translate("Success"),
                            Translator.Translate("SetUpTaxExemptionSuccessMessage"),
                            Translator.Translate("Ok"))
                        .ConfigureAwait(false);

                // The back navigation waits until the success message has been dismissed.
                await this.NavigationService.NavigateBackTo<Core.Navigation.CategoryViewModel>().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The catch also covers the success dialog and the back navigation, so a throw
                // there shows the error message after a success message.
                Telemetry.TrackError(ex);
                await DialogService
                        .DisplayMessage(
                            this.Translator.Translate("ErrorLabel"),
                            this.Translator.Translate("SetUpTaxExemptionErrorMessage"),
                            this.Translator.Translate("Ok"))
                        .ConfigureAwait(false);
            }
            finally
            {
                // After a successful NavigateBackTo, CurrentViewModel is the page now shown, so
                // busy is cleared there, and that may not be the view model marked busy at the
                // start.
                if (NavigationService.CurrentViewModel is ISetMeBusy currentViewModel)
                {
                    await currentViewModel.SetMeBusy(false).ConfigureAwait(false);
                }
            }
        }
    }
}
