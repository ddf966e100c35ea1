/*
 * Submits a change-product service request for an agreement: the user picks a product type and
 * dates, continues to a mandatory file-upload screen, confirms in a dialog, and the code then
 * posts a CRM service request carrying an XML payload and an optional file. Control passes from
 * ExecuteContinueAsync through the upload screen's onCompleted callback into ConfirmAction, whose
 * dialog command runs ExecuteConfirmCommand. The uploaded document and the built request are held
 * in fields between these steps, so PopulateServiceRequestData must run before CallCrmTicketApi.
 * The constructor starts name-based lookups of the ticket category, sub-category, source and
 * sub-source, whose crmTicket values are read when the request is built.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class ChangeProductViewModel : AmendAgreementBaseCrmViewModel<BreChangeProductMetadata>
    {
        /// <summary>
        /// File handed back by the upload screen under the "uploadedDocument" key; it stays null
        /// when that key is absent, and the request is then sent without a file.
        /// </summary>
        private FileFieldMetaData _document;
        /// <summary>
        /// Null until PopulateServiceRequestData fills it just before CallCrmTicketApi sends it.
        /// </summary>
        private ServiceRequest _serviceRequest;

        public ChangeProductViewModel(
               INavigationService navigationService,
               INavigationStore navigationStore,
               IApiService apiManagerService,
               IToastMessageHelper toastMessageHelper,
               ITranslator translator,
               IConfiguration configuration,
               IBreMetadataFactory breMetadataFactory,
               IFormatSourceFactory formatSourceFactory,
               ITelemetryService telemetryService,
               IDialogService dialogService)
               : base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator, configuration, breMetadataFactory, formatSourceFactory, telemetryService, dialogService)
        {
            Title = Translator.Translate("ChangeProduct");
            Category = CategoryType.ServiceRequest;
            FetchUpgradeDowngradeKeyReferenceTypes();
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.SubmitChangeProduct;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.AmendAgreementActions;

        private string CrmXmlContent
        {
            get
            {
                // Serialises the sale id, both dates, the product name, the product type and the
                // description into one XML string. A null agreement or product type gives an empty
                // element, since XElement ignores null content. EndDate is read with .Value.Value,
                // so it must hold a value by this point.
                var rootElement = new XDocument(
                    new XElement("root",
                        new XElement("accounts",
                            new XElement("item",
                                new XElement("saleDetails",
                                    new XElement("item",
                                        new XElement("saleId", Agreement?.SaleId),
                                        new XElement("bookingDetails",
                                            new XElement("item",
                                                new XElement("startDate", StartDate?.Value?.ToString(ADateTimeFormatSource.GetFormat("YearMonthDate"))),
                                                new XElement("endDate", EndDate?.Value.Value.ToString(ADateTimeFormatSource.GetFormat("YearMonthDate"))),
                                                new XElement("inventoryName", ProductName.Value),
                                                new XElement("productTypeName", SelectedProductType?.ProductTypeName))))))),
                        new XElement("description", Description.Value)));
                // DisableFormatting keeps the XML on one line with no indentation whitespace.
                return rootElement.ToString(SaveOptions.DisableFormatting);
            }
        }

        /// <summary>
        /// Continue is allowed only when both date fields pass their rules, including the pair rule
        /// added in InitializeAsync, and a product type is chosen; a null date field counts as
        /// invalid.
        /// </summary>
        protected override bool Validate()
        {
            return
                StartDate?.Validate() == true &&
                EndDate?.Validate() == true &&
                SelectedProductType != null;
        }

        protected override async Task InitializeAsync(BreChangeProductMetadata breMetadata)
        {
            await base.InitializeAsync(breMetadata);

            // Added after base initialisation so StartDate and EndDate already exist; it links
            // EndDate's validation to StartDate through the '>' comparison and shows the
            // translated cross-validation message.
            EndDate.AddRule(new DatePairValidationRule(StartDate, '>')
            {
                ValidationMessage = Translator.Translate("AmendCrossValidationMessage"),
            });
        }

        /// <summary>
        /// Opens the upload screen with the file marked mandatory, passing the agreement, the
        /// contact and a callback; the flow resumes in ConfirmAction when that screen invokes
        /// onCompleted. Any error is logged and shown, and the busy flag is cleared in every case.
        /// </summary>
        protected override async Task ExecuteContinueAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // The parameter expects an Action, so the async call is wrapped in a lambda;
                // ConfirmAction catches its own exceptions, which matters because they would not
                // reach any caller from this lambda.
                Action<INavigationParameters> onCompleted = async p => await ConfirmAction(p);

                var navigationParameters = new NavigationParameters
                {
                    { "agreement", Agreement },
                    { "contact", Contact },
                    { "isMandatory", true },
                    { "onCompleted", onCompleted },
                };

                await NavigationService.NavigateAsync<AmendAgreementAddFileViewModel>(navigationParameters, false).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                await TelemetryService.TrackError(e);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ChangeProductErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private void FetchUpgradeDowngradeKeyReferenceTypes()
        {
            FetchCrmTicketCategory("New Agreements");
            FetchCrmTicketSubCategory("Internal Moves");
            FetchCrmTicketSource("Internal System");
            FetchCrmTicketSubSource("Centre Portal (R-Zone)");
        }

        /// <summary>
        /// Stores the uploaded file, prepares the confirmation dialog and shows it; nothing is sent
        /// until the dialog's confirm command runs.
        /// </summary>
        private async Task ConfirmAction(INavigationParameters parameters)
        {
            try
            {
                parameters.TryGetValue("uploadedDocument", out _document);

                // The dialog view model is created once and reused, so its message and From text
                // describe the original agreement, while To is refreshed below on every pass.
                if (AmendAgreementConfirmationDialogViewModel == null)
                {
                    AmendAgreementConfirmationDialogViewModel = new AmendAgreementConfirmationDialogViewModel
                    {
                        ConfirmCommand = new AsyncCommand(ExecuteConfirmCommand, () => !IsBusy),
                        ConfirmationMessage = string.Format(Translator.Translate("LblChangeProductMessage"), Agreement.Title),
                        From = $" {Agreement.Title}, {Agreement.StartDateTime.ToString(ADateTimeFormatSource.GetFormat())} - {Agreement.EndDateTime.ToString(ADateTimeFormatSource.GetFormat())}",
                    };
                }

                // Rebuilt from the current selection each time, so changes made after an earlier
                // visit show up in the dialog.
                AmendAgreementConfirmationDialogViewModel.To = $" {SelectedProductType?.ProductTypeName}, {StartDate?.Value?.ToString(ADateTimeFormatSource.GetFormat())} - {EndDate?.Value?.ToString(ADateTimeFormatSource.GetFormat())} ";
                AmendAgreementConfirmationDialogViewModel.CrmTicketInfo = Translator.Translate("LblCrmTicketView");

                NavigationService.TryDisplayDialogWithContent<AmendAgreementConfirmationDialogViewModel>("thl-warning", Translator.Translate("LblConfirm"), AmendAgreementConfirmationDialogViewModel);
            }
            catch (Exception e)
            {
                await TelemetryService.TrackError(e);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ChangeProductErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // Clears the busy flag even when preparing or showing the dialog threw.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs when the user confirms: it marks the visible screen busy, closes the dialog, builds
        /// and sends the request, then records telemetry. Telemetry is recorded whenever
        /// CallCrmTicketApi returns without throwing, including when the API reports failure.
        /// </summary>
        private async Task ExecuteConfirmCommand()
        {
            try
            {
                var currentViewModel = NavigationService.CurrentViewModel;
                // Busy is set on whichever view model is current, not on this one, so the
                // indicator appears on the visible screen; the finally block clears it the same
                // way.
                if (currentViewModel is ISetMeBusy setMeBusyViewModel)
                {
                    await setMeBusyViewModel.SetMeBusy(true).ConfigureAwait(false);
                }

                await NavigationService.PopDialog().ConfigureAwait(false);

                // Order matters: CallCrmTicketApi sends whatever _serviceRequest holds, so the
                // request must be populated first.
                PopulateServiceRequestData();
                await CallCrmTicketApi().ConfigureAwait(false);

                TelemetryService.TrackActionEvent(new SubmitChangeProductTelemetryAction(Agreement?.BookingId, Agreement?.Title, ProductType.Value, ProductName.Value));
            }
            catch (Exception e)
            {
                await TelemetryService.TrackError(e);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ChangeProduct"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                var currentViewModel = NavigationService.CurrentViewModel;
                if (currentViewModel is ISetMeBusy setMeBusyViewModel)
                {
                    await setMeBusyViewModel.SetMeBusy(false).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Combines fixed type and source strings, the signed-in user's email, the context's
        /// location and account, today's date, the ticket lookup values and CrmXmlContent.
        /// Context.SelectedAccount must be set, or reading its Id throws.
        /// </summary>
        private void PopulateServiceRequestData()
        {
            _serviceRequest = new ServiceRequest
            {
                Description = "Internal Moves (Exceptions only)/VO Change Product",
                RequesterEmail = ManagerService.User?.Email,
                LocationNumber = Context.LocationNumber,
                ServiceRequestTypeName = "Internal Moves (Exceptions only)/VO Change Product",
                ServiceRequestSource = "CRM",
                CreateDate = DateTime.Now.ToString(ADateTimeFormatSource.GetFormat("YearMonthDate")),
                AccountId = Context.SelectedAccount.Id,
                CategoryId = crmTicketCategory,
                SubCategoryId = crmTicketSubCategory,
                Source = crmTicketSource,
                SubSource = crmTicketSubSource,
                Type = "1",
                XmlContent = CrmXmlContent,
            };
        }

        /// <summary>
        /// Sends the request, plus the file when one is present, as a single list. On failure it
        /// logs the error, shows a message and stays on this screen; on success it confirms and
        /// returns to the agreement selection screen.
        /// </summary>
        private async Task CallCrmTicketApi()
        {
            await NavigationService.PopDialog().ConfigureAwait(false);

            var requestData = new List<object> { _serviceRequest };

            // A document with no single file is skipped, so the list then holds only the request.
            if (_document?.FileValue?.Value?.SingleFile != null)
            {
                requestData.Add(_document.FileValue.Value.SingleFile);
            }

            // A false result covers a refused request; exceptions propagate to the catch in
            // ExecuteConfirmCommand.
            var result = await ManagerService.CreateCrmServiceRequest(requestData).ConfigureAwait(false);

            if (!result)
            {
                await TelemetryService.TrackError(new Exception(AppResources.ChangeProductErrorMessage));
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ChangeProductErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                return;
            }

            await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("ChangeProductSuccessMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            await NavigationService.NavigateBackTo<SelectAgreementViewModel>().ConfigureAwait(false);
        }
    }
}
