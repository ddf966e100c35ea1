/*
 * Collects a product type, dates and a description to upgrade or downgrade an agreement, then
 * raises a CRM service request for it. Continue requires a file upload first; the add-file page's
 * callback opens a confirmation dialog. Confirming that dialog builds the ServiceRequest,
 * including an XML summary of the change, and submits it with any uploaded file. The uploaded
 * document and the built request are kept in fields between these steps, so ConfirmAction must run
 * before ExecuteConfirmCommand, and PopulateServiceRequestData before CallCrmTicketApi.
 */
using Fenmetor.BribeTec.Client.Core.Common;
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
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// View model for the upgrade or downgrade product journey. It builds on the CRM
    /// amend-agreement base and its ticket category fields.
    /// </summary>
    public class UpgradeDowngradeProductViewModel : AmendAgreementBaseCrmViewModel<BreUpgradeDowngradeProductMetadata>
    {
        /// <summary>
        /// Set by PopulateServiceRequestData and read by CallCrmTicketApi when it builds the
        /// request payload.
        /// </summary>
        private ServiceRequest _serviceRequest;
        /// <summary>
        /// The file returned by the add-file page, captured in ConfirmAction. It may be null, in
        /// which case only the service request is sent.
        /// </summary>
        private FileFieldMetaData _document;

        /// <summary>
        /// Unlike the recent-renewal journey, this constructor also receives a toast helper and
        /// configuration, which it passes to the base.
        /// </summary>
        public UpgradeDowngradeProductViewModel(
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
            // The title and the CRM reference lookups below are both started while the view model
            // is being constructed.
            Title = Translator.Translate("UpgradeDowngradeProduct");

            // The ticket lookups run here, before any user input, because the later request reads
            // crmTicketCategory, crmTicketSubCategory, crmTicketSource and crmTicketSubSource.
            FetchUpgradeDowngradeKeyReferenceTypes();
        }

        /// <inheritdoc />
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.UpgradeDowngradeProductEvent;

        /// <inheritdoc />
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ContactBribeTec;

        /// <summary>
        /// Gets the CRM XML content.
        /// </summary>
        private string CrmXmlContent => new XDocument(
            new XElement("root",new XElement("accounts",
                new XElement("item",
                    new XElement("saleDetails",
                        new XElement("item",
                            new XElement("bookingDetails",
                                new XElement("item",
                                    new XElement("startDate", StartDate?.Value?.ToString(ADateTimeFormatSource.GetFormat("YearMonthDate"))),
                                    new XElement("endDate", EndDate?.Value.Value.ToString(ADateTimeFormatSource.GetFormat("YearMonthDate"))),
                                    new XElement("productTypeName", ProductType.Value)
                                )
                            )
                        )
                    )
                )
            ),
            new XElement("requestDetails",
                new XElement("reasonForRequest", Description.Value),
                new XElement("taskEffectiveDate")
            ),
            new XElement("description", Description.Value)
           )).ToString(SaveOptions.DisableFormatting);

        /// <summary>
        /// Performs validation on this instance.
        /// </summary>
        /// <returns><c>True</c> when valid, otherwise <c>false</c>.</returns>
        protected override bool Validate()
        {
            // Each property check is compared with true, so a null StartDate, EndDate or
            // Description counts as invalid instead of throwing. A product variant must also be
            // selected.
            return StartDate?.Validate() == true && EndDate?.Validate() == true && SelectedProductVariantType != null && Description?.Validate() == true;
        }

        /// <inheritdoc />
        protected override async Task ExecuteContinueAsync()
        {
           
            // Any failure while starting the flow shows the upgrade/downgrade error message, and
            // the user stays on this page.
            try
            {
                // Busy is cleared in finally once the add-file navigation returns. ConfirmAction
                // clears it again when the callback runs.
                await SetIsBusy(true).ConfigureAwait(false);
                // The async lambda becomes a fire-and-forget Action, so the add-file page cannot
                // await it. This is why ConfirmAction catches its own exceptions.
                var onCompleted = new Action<INavigationParameters>(async p => await ConfirmAction(p));


                var navigationParameters = new NavigationParameters
                {
                    { "agreement", Agreement },
                    { "contact", Contact },
                    { "isMandatory", true },
                    { "onCompleted", onCompleted },
                };

                // The file step is mandatory; it only returns control here through onCompleted.
                await NavigationService.NavigateAsync<AmendAgreementAddFileViewModel>(navigationParameters).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("UpgradeDowngradeProductErrorMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The four CRM ticket lookups use fixed names: category, sub-category, source and
        /// sub-source.
        /// </summary>
        private void FetchUpgradeDowngradeKeyReferenceTypes()
        {
            FetchCrmTicketCategory("New Agreements");
            FetchCrmTicketSubCategory("Internal Moves");
            FetchCrmTicketSource("Internal System");
            FetchCrmTicketSubSource("Centre Portal (R-Zone)");
        }
        /// <summary>
        /// Runs when the add-file page completes. It opens the confirmation dialog, whose confirm
        /// command leads to ExecuteConfirmCommand.
        /// </summary>
        private async Task ConfirmAction(INavigationParameters parameters)
        {
            try
            {
              
                // The uploaded document is read from the returned parameters and kept for
                // CallCrmTicketApi.
                parameters.TryGetValue("uploadedDocument", out _document);

                // Instntiate only if its null
                AmendAgreementConfirmationDialogViewModel ??= new AmendAgreementConfirmationDialogViewModel
                {
                    ConfirmCommand = new AsyncCommand(ExecuteConfirmCommand, () => !IsBusy),
                    ConfirmationMessage = Translator.Translate("LblUpgradeDowngradeChangeMessage"),
                    From = " " + CurrentProductVariantTypeName + ", " + Agreement.StartDateTime.ToString(ADateTimeFormatSource.GetFormat()) + " - " + Agreement.EndDateTime.ToString(ADateTimeFormatSource.GetFormat())
                };
                // To is rebuilt on every call, so repeated confirmations show the currently
                // selected product and dates, even though the dialog view model is reused.
                AmendAgreementConfirmationDialogViewModel.To = " " + ProductType.Value + ", " + StartDate.Value?.ToString(ADateTimeFormatSource.GetFormat()) + " - " + EndDate.Value?.ToString(ADateTimeFormatSource.GetFormat()) + " ";
                AmendAgreementConfirmationDialogViewModel.CrmTicketInfo = Translator.Translate("LblCrmTicketView");

                // The dialog is shown without awaiting. Submission only happens if the user
                // presses Confirm.
                NavigationService.TryDisplayDialogWithContent<AmendAgreementConfirmationDialogViewModel>("thl-warning", Translator.Translate("LblConfirm"), AmendAgreementConfirmationDialogViewModel);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("UpgradeDowngradeProductErrorMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // Busy is cleared once the dialog is shown. The confirm command can only execute
                // while IsBusy is false, so this enables it.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Executes the finalize amend journey command.
        /// </summary>
        /// <returns>An awaitable <see cref="Task"/>.</returns>
        private async Task ExecuteConfirmCommand()
        {
           
            // The busy state goes to whichever view model is currently on top, not necessarily
            // this one.
            try
            {
                // Only view models that implement ISetMeBusy are marked busy; any other view model
                // is left as it is.
                var currentViewModel = NavigationService.CurrentViewModel;
                if (currentViewModel is ISetMeBusy setMeBusy)
                {
                    await setMeBusy.SetMeBusy(true).ConfigureAwait(false);
                }
                // The dialog is closed before the request is built and sent.
                await NavigationService.PopDialog().ConfigureAwait(false);
                // Populate the service request data
                PopulateServiceRequestData();

                // Call the CRM ticket creation API
                await CallCrmTicketApi().ConfigureAwait(false);

                // Track the action event
                TelemetryService.TrackActionEvent(new SubmitUpgradeDowngradeProductTelemetryAction(Agreement?.BookingId, ProductName.Value, ProductType.Value));
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("UpgradeDowngradeProductErrorMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // CurrentViewModel is read again here because the navigation in between may have
                // changed which page is on top.
                var currentViewModel = NavigationService.CurrentViewModel;
                if (currentViewModel is ISetMeBusy setMeBusy)
                {
                    await setMeBusy.SetMeBusy(false).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Must run before CallCrmTicketApi, which sends the stored _serviceRequest. CrmXmlContent
        /// is evaluated here, so the XML captures the values at confirmation time. Context and
        /// SelectedAccount are dereferenced directly, without null checks.
        /// </summary>
        private void PopulateServiceRequestData()
        {
            _serviceRequest = new ServiceRequest
            {
                Description = "Internal Moves (Exceptions only)/VO Upgrades/Downgrade",
                RequesterEmail = ManagerService.User?.Email,
                LocationNumber = Context.LocationNumber,
                ServiceRequestTypeName = "Internal Moves (Exceptions only)/VO Upgrades/Downgrade",
                ServiceRequestSource = "CRM",
                CreateDate = DateTime.Now.ToString(ADateTimeFormatSource.GetFormat("YearMonthDate")),
                AccountId = Context.SelectedAccount.Id,
                CategoryId = crmTicketCategory,
                SubCategoryId = crmTicketSubCategory,
                Source = crmTicketSource,
                SubSource = crmTicketSubSource,
                Type = "1",
                XmlContent = CrmXmlContent
            };
        }

        /// <summary>
        /// Success or failure is reported to the user here, not thrown. So ExecuteConfirmCommand
        /// still records its submit telemetry when the API returns false.
        /// </summary>
        private async Task CallCrmTicketApi()
        {
            // Another dialog pop is awaited before sending.
            await NavigationService.PopDialog().ConfigureAwait(false);

            // The payload is a list with the service request first, followed by the uploaded file
            // when one exists.
            var requestData = new List<object> { _serviceRequest };

            // The file is attached only when the whole chain down to SingleFile is non-null.
            // Otherwise, the request goes out on its own.
            if (_document?.FileValue?.Value?.SingleFile != null)
            {
                requestData.Add(_document.FileValue.Value.SingleFile);
            }

            // The API reports its outcome as a boolean. False leads to the error branch below.
            var result = await ManagerService.CreateCrmServiceRequest(requestData).ConfigureAwait(false);

            if (!result)
            {
                // A failed request is recorded in telemetry as a new exception, using that
                // resource text as its message.
                Telemetry.TrackError(new Exception(AppResources.UpcomingRenewalPriceErrorMessage));
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("UpgradeDowngradeProductErrorMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);
            }
            else
            {
                await DialogService.DisplayMessage(
                    Translator.Translate("Success"), 
                    Translator.Translate("UpgradeDowngradeSuccessMessage"),
                    Translator.Translate("Ok")
                ).ConfigureAwait(false);

                // After the user dismisses the success message, navigation returns to the
                // agreement selection page.
                await NavigationService.NavigateBackTo<SelectAgreementViewModel>().ConfigureAwait(false);
            }
        }
    }
}
