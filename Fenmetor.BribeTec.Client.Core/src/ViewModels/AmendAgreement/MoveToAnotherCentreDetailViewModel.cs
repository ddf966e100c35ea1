/*
 * Collects the details for moving an agreement to a different centre and submits them as a CRM
 * service request. The target centre arrives as the "newCenterToMove" navigation parameter.
 * Continuing opens a mandatory file-upload page, and that page's completion callback builds and
 * shows a confirmation dialog. Confirming closes the dialog, builds the service request with an
 * XML payload taken from the form fields, and sends it together with any uploaded file. On success
 * the user is taken back to the agreement selection view; any failure is tracked and shown as an
 * error message.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class MoveToAnotherCentreDetailViewModel : AmendAgreementBaseCrmViewModel<BreMoveToAnotherCentreMetadata>
    {
        #region private vars
        /// <summary>
        /// Built only in PopulateServiceRequestData and read in CallCrmTicketApi, so
        /// ExecuteConfirmCommand must call them in that order.
        /// </summary>
        private ServiceRequest _serviceRequest;
        /// <summary>
        /// Filled from the upload page's "uploadedDocument" parameter in ConfirmAction; if that
        /// page passes no document it stays null and only the service request is sent.
        /// </summary>
        private FileFieldMetaData _document;
        private Location _newCenterToMove;
        #endregion
        public override Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryEventId TelemetryEventId => Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryEventId.AmendAgreementMoveToAnotherCentreDetailView;
        public override Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryRootEventId TelemetryRootEventId => Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryRootEventId.AmendAgreementFlow;

        /// <summary>
        /// Joins the name and location number with a space, so with no centre set the title is a
        /// single space.
        /// </summary>
        public string NewCenterToMoveTitle { get { return $"{NewCenterToMove?.Name} {NewCenterToMove?.LocationNumber}"; } }

        public Location NewCenterToMove
        {
            get { return _newCenterToMove; }
            set
            {
                // The title is derived from this property, so its change is raised only when
                // SetProperty reports that the centre actually changed.
                if (SetProperty(ref _newCenterToMove, value))
                {
                    OnPropertyChanged(nameof(NewCenterToMoveTitle));
                }
            }
        }

        #region helpers
        /// <summary>
        /// Rebuilt on every read, so it captures the form values at the moment
        /// PopulateServiceRequestData runs. Dates use the year-month-date format and the result is
        /// serialized without indentation. With centre "North" number 12 and description "Needs
        /// space", the description element reads "Move to North 12 - Needs space".
        /// </summary>
        private string CrmXmlContent =>
            new XDocument(
                new XElement("root",
                new XElement("accounts",
                    new XElement("item",
                        new XElement("saleDetails",
                            new XElement("item",
                                new XElement("saleId", Agreement?.SaleId)))),
                                   new XElement("bookingDetails",
                                       new XElement("item",
                                           new XElement("startDate", StartDate?.Value?.ToString(ADateTimeFormatSource.GetFormat(DateTimeFormatSourceTypes.YearMonthDate))),
                                           new XElement("endDate", EndDate?.Value.Value.ToString(ADateTimeFormatSource.GetFormat(DateTimeFormatSourceTypes.YearMonthDate))),
                                           new XElement("inventoryName", ProductName?.Value),
                                           new XElement("productTypeName", SelectedProductType?.ProductTypeName)
                                       )
                                   )
                               ),
                               new XElement("requestDetails",
                                    new XElement("newCentreNumber", NewCenterToMove.LocationNumber)
                               ),
                               new XElement("description", $"Move to {NewCenterToMoveTitle} - {Description?.Value}")
                               )).ToString(SaveOptions.DisableFormatting);
        #endregion

        public MoveToAnotherCentreDetailViewModel(INavigationService navigationService, INavigationStore navigationStore, IApiService apiManagerService, IToastMessageHelper toastMessageHelper, ITranslator translator, IConfiguration configuration, IBreMetadataFactory breMetadataFactory, IFormatSourceFactory formatSourceFactory, ITelemetryService telemetryService, IDialogService dialogService) :
            base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator, configuration, breMetadataFactory, formatSourceFactory, telemetryService, dialogService)
        {
            // The four CRM reference lookups start here, well before any request is built from
            // their results.
            Title = Translator.Translate("MoveToAnotherCentre");
            FetchUpgradeDowngradeKeyReferenceTypes();
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatedToAsync(navigationParameters).ConfigureAwait(false);
            // The centre is replaced only when the parameter is present; otherwise any earlier
            // value is kept.
            if (navigationParameters.TryGetValue("newCenterToMove", out Location newCenter))
            {
                NewCenterToMove = newCenter;
            }
        }

        /// <summary>
        /// Each check compares against true, so a null date or description field counts as invalid
        /// rather than throwing.
        /// </summary>
        protected override bool Validate()
        {
            return StartDate?.Validate() == true
                && EndDate?.Validate() == true
                && SelectedProductType != null
                && Description?.Validate() == true;
        }

        /// <summary>
        /// Does not submit anything: it opens the add-file page with the upload marked mandatory,
        /// and the real work continues in ConfirmAction once that page invokes the callback.
        /// </summary>
        protected override async Task ExecuteContinueAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // The async lambda is wrapped in a plain Action, so the upload page cannot await
                // it; ConfirmAction therefore catches and reports its own errors.
                Action<INavigationParameters> onCompleted = new Action<INavigationParameters>(async (p) => await ConfirmAction(p));

                NavigationParameters navigationParameters = new NavigationParameters { { "agreement", Agreement }, { "contact", Contact }, { "isMandatory", true }, { "onCompleted", onCompleted } };

                await NavigationService.NavigateAsync<AmendAgreementAddFileViewModel>(navigationParameters).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("MoveToAnotherCentreErrorMessage"), Translator.Translate("Ok"))
                    .ConfigureAwait(false);
            }
            finally
            {
                // Clears the busy state once navigation completes; ConfirmAction clears it again
                // after the callback runs.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Receives the upload page's parameters through the onCompleted callback.
        /// </summary>
        private async Task ConfirmAction(INavigationParameters parameters)
        {
            try
            {
                parameters.TryGetValue("uploadedDocument", out _document);
                // The dialog model is created once and reused, so its command, message and From
                // text keep the values from the first call, while To and CrmTicketInfo below are
                // refreshed on every call.
                if (AmendAgreementConfirmationDialogViewModel == null)
                {
                    AmendAgreementConfirmationDialogViewModel = new AmendAgreementConfirmationDialogViewModel
                    {
                        ConfirmCommand = new AsyncCommand(ExecuteConfirmCommand, () => !IsBusy),
                        ConfirmationMessage = string.Format(Translator.Translate("LblMoveToAnotherCenterMessage"), Agreement.Title),
                        From = $" {SelectedCentreLocation?.Name} {SelectedCentreLocation?.LocationNumber} {Agreement?.StartDateTime.ToString(ADateTimeFormatSource.GetFormat())} - {StartDate?.Value?.ToString(ADateTimeFormatSource.GetFormat())} "
                    };
                }
                // Shows the target centre with the current start and end dates.
                AmendAgreementConfirmationDialogViewModel.To = $" {NewCenterToMoveTitle}, {StartDate?.Value?.ToString(ADateTimeFormatSource.GetFormat())} - {EndDate?.Value?.ToString(ADateTimeFormatSource.GetFormat())} ";
                AmendAgreementConfirmationDialogViewModel.CrmTicketInfo = Translator.Translate("LblCrmTicketView");
                NavigationService.TryDisplayDialogWithContent("thl-warning", Translator.Translate("LblConfirm"), AmendAgreementConfirmationDialogViewModel);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("MoveToAnotherCentreErrorMessage"), Translator.Translate("Ok"))
                    .ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs when the user confirms in the dialog, and it is disabled while IsBusy. The busy
        /// flag is set on whichever view model is current, not necessarily this one.
        /// </summary>
        private async Task ExecuteConfirmCommand()
        {
            try
            {
                if (NavigationService.CurrentViewModel is ISetMeBusy currentViewModel)
                {
                    await currentViewModel.SetMeBusy(true).ConfigureAwait(false);
                }
                // The confirmation dialog is closed before the request is built and sent.
                await NavigationService.PopDialog().ConfigureAwait(false);
                PopulateServiceRequestData();
                await CallCrmTicketApi().ConfigureAwait(false);
                // Tracked whenever CallCrmTicketApi returns normally, which includes the case
                // where the API reported failure.
                TelemetryService.TrackActionEvent(new SubmitMoveToOtherCentreTelemetryAction(Agreement?.BookingId, Agreement?.Title));
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("MoveToAnotherCentreErrorMessage"), Translator.Translate("Ok"))
                    .ConfigureAwait(false);
            }
            finally
            {
                // The current view model is looked up again here, so the busy flag is cleared on
                // whatever is current after any navigation that took place.
                if (NavigationService.CurrentViewModel is ISetMeBusy currentViewModel)
                {
                    await currentViewModel.SetMeBusy(false).ConfigureAwait(false);
                }
            }
        }

        #region CrmTicketAPIHelpers

        /// <summary>
        /// Looks up the CRM category, subcategory, source and subsource by fixed names;
        /// PopulateServiceRequestData later reads the resulting ids from crmTicketCategory,
        /// crmTicketSubCategory, crmTicketSource and crmTicketSubSource.
        /// </summary>
        private void FetchUpgradeDowngradeKeyReferenceTypes()
        {
            FetchCrmTicketCategory("New Agreements");
            FetchCrmTicketSubCategory("Transfer to Another Centre");
            FetchCrmTicketSource("Internal System");
            FetchCrmTicketSubSource("Centre Portal (R-Zone)");
        }

        /// <summary>
        /// Uses Context.SelectedAccount without a null check, and stamps CreateDate from the local
        /// clock in year-month-date form.
        /// </summary>
        private void PopulateServiceRequestData()
        {
            _serviceRequest = new ServiceRequest
            {
                Description = "Agreements / Transfers to Another Centre",
                RequesterEmail = ManagerService.User?.Email,
                LocationNumber = Context.LocationNumber,
                ServiceRequestTypeName = "Agreements / Transfers to Another Centre",
                ServiceRequestSource = "CRM",
                CreateDate = DateTime.Now.ToString(ADateTimeFormatSource.GetFormat(DateTimeFormatSourceTypes.YearMonthDate)),
                AccountId = Context.SelectedAccount.Id,
                CategoryId = crmTicketCategory,
                SubCategoryId = crmTicketSubCategory,
                Source = crmTicketSource,
                SubSource = crmTicketSubSource,
                Type = "1",
                XmlContent = CrmXmlContent
            };
        }

        private async Task CallCrmTicketApi()
        {
            await NavigationService.PopDialog().ConfigureAwait(false);
            // The service request always goes first, followed by the uploaded file only when one
            // exists.
            var requestData = new List<object> { _serviceRequest };
            if (_document?.FileValue?.Value?.SingleFile != null)
            {
                requestData.Add(_document.FileValue.Value.SingleFile);
            }
            var result = await ManagerService.CreateCrmServiceRequest(requestData).ConfigureAwait(false);
            // On a false result the error is tracked and shown, and the user stays on this page.
            if (!result)
            {
                Telemetry.TrackError(new Exception(AppResources.MoveToAnotherCentreErrorMessage));
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("MoveToAnotherCentreErrorMessage"), Translator.Translate("Ok"))
                    .ConfigureAwait(false);
                return;
            }
            await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("MoveCentreSuccessMessage"), Translator.Translate("Ok"))
                .ConfigureAwait(false);
            // On success the navigation stack returns to the agreement selection view.
            await NavigationService.NavigateBackTo<SelectAgreementViewModel>().ConfigureAwait(false);
        }
        #endregion 
    }
}
