/*
 * Captures renewal terms for reinstating a recently terminated agreement and turns them into a CRM
 * service request with an XML booking payload. InitializeAsync must run first: it builds the date
 * and price properties from business-rule metadata, sets the end date and attaches change
 * handlers. ServiceRequest serializes the current property values through CrmXmlContent each time
 * it is read. Continue routes through the add-file screen, whose completion callback calls
 * ConfirmAction with this journey's termination texts.
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.VirtualOfficeCrmJourneys;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// The generic base supplies Agreement, Contact, the shared properties and helpers such as
    /// SetEndDate, GetActualEndDate and ConfirmAction.
    /// </summary>
    public class RenewRecentTerminationCrmViewModel : AmendVirtualOfficeCrmBaseViewModel<BreRenewRecentTerminationCrmMetadata>
    {
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.RenewRecentTerminationViewed;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.RenewalsVoAmendAgreement;

        /// <summary>
        /// The object is rebuilt on every access, so its timestamp and XML track any edits made
        /// since initialization.
        /// </summary>
        protected override ServiceRequest ServiceRequest =>
                    new ServiceRequest
                    {
                        Description = "Renewals/VO Renew Recent Termination",
                        RequesterEmail = ManagerService.User?.Email,
                        LocationNumber = Context?.LocationNumber,
                        ServiceRequestTypeName = "Renewals/VO Renew Recent Termination",
                        ServiceRequestSource = "CRM",
                        CreateDate = DateTime.Now.ToString(ADateTimeFormatSource.GetFormat("YearMonthDate")),
                        AccountId = Context?.SelectedAccount?.Id,
                        CategoryId = crmTicketCategory,
                        SubCategoryId = crmTicketSubCategory,
                        Source = crmTicketSource,
                        SubSource = crmTicketSubSource,
                        Type = "1",
                        XmlContent = CrmXmlContent
                    };

        private string CrmXmlContent
        {
            get
            {
                // The actual end date is evaluated once and reused. A missing value yields an
                // empty endDate element.
                var actualEndDate = GetActualEndDate();
                // Null values from the null-conditional reads produce empty elements.
                // DisableFormatting returns the document as a single unindented line.
                return new XDocument(new XElement("root",
                    new XElement("accounts",
                        new XElement("item",
                            new XElement("saleDetails",
                                new XElement("item",
                                    new XElement("saleId", Agreement?.SaleId),
                                    new XElement("bookingDetails",
                                        new XElement("item",
                                            new XElement("startDate", StartDate?.Value?.ToString(ADateTimeFormatSource.GetFormat("YearMonthDate"))),
                                            new XElement("endDate", actualEndDate.HasValue ? actualEndDate.Value.ToString(ADateTimeFormatSource.GetFormat("YearMonthDate")) : string.Empty),
                                            new XElement("monthToMonth", IsMonthToMonth?.CurrentValue),
                                            new XElement("fullTerm", CalculateFullTerm() ?? 0),
                                            new XElement("overridePrice", OverridePrice?.Value),
                                            new XElement("renewalPrice", RenewalPrice?.Value),
                                            new XElement("salesOwner", ManagerService.User?.EmployeeId),
                                            new XElement("productTypeName", Agreement?.ProductTypeName)
                                        )
                                    )
                                )
                            )
                        )
                    )
                )).ToString(SaveOptions.DisableFormatting);
            }
        }

        public RenewRecentTerminationCrmViewModel(INavigationService navigationService, INavigationStore navigationStore, IApiService apiManagerService, ITranslator translator,
                    IBreMetadataFactory breMetadataFactory, IFormatSourceFactory formatSourceFactory, ITelemetryService telemetryService, IDialogService dialogService) :
                    base(navigationService, navigationStore, apiManagerService, translator, breMetadataFactory, formatSourceFactory, telemetryService, dialogService) => Title = Translator.Translate("RenewRecentTermination");

        protected override async Task ExecuteContinueAsync()
        {
            try
            {
                // Busy is shown for the duration of the navigation, and the finally block resets
                // it on both success and failure.
                await SetIsBusy(true).ConfigureAwait(false);

                // When invoked, the callback forwards the parameters it receives and the
                // translated termination prompt, success and error messages to ConfirmAction.
                void onCompleted(INavigationParameters p) => ConfirmAction(p, Translator.Translate("LblRenewRecentTerminationMessage"), Translator.Translate("RenewRecentTerminationSuccessMessage"),
                                                                            Translator.Translate("RenewRecentTerminationErrorMessage"));

                var navigationParameters = new NavigationParameters
                {
                    { "agreement", Agreement },
                    { "contact", Contact },
                    { "isMandatory", true },
                    { "onCompleted", (Action<INavigationParameters>)onCompleted }
                };

                await NavigationService.NavigateAsync<AmendAgreementAddFileViewModel>(navigationParameters).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The exception is tracked and reported in a dialog, then swallowed.
                Telemetry.TrackError(ex);

                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                                        Translator.Translate("RenewRecentTerminationErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        protected override async Task InitializeAsync(BreRenewRecentTerminationCrmMetadata breMetadata)
        {
            await base.InitializeAsync(breMetadata).ConfigureAwait(false);

            // Both dates share the date format source used later when writing the XML.
            StartDate = breMetadata.StartDate.ToValidatableProperty(ADateTimeFormatSource);
            EndDate = breMetadata.EndDate.ToValidatableProperty(ADateTimeFormatSource);
            // The end date is invalid unless it is the last day of its month.
            EndDate.AddRule(new LastDayOfTheMonthValidationRule<DateTime?> { ValidationMessage = Translator.Translate("EndDateLastDayErrorMessage") });
            IsMonthToMonth = breMetadata.IsMonthToMonth;
            RenewalPrice = breMetadata.RenewalPrice.ToValidatableProperty();
            OverridePrice = breMetadata.OverridePrice.ToValidatableProperty();
            // Each override price change is copied into the renewal price, then Continue's
            // executability is re-evaluated.
            OverridePrice.ValueChanged += (sender, e) =>
            {
                RenewalPrice.Value = OverridePrice.Value;
                ContinueCommand?.ChangeCanExecute();
            };
            // A null month-to-month flag becomes false via GetValueOrDefault.
            var isMonthToMonth = IsMonthToMonth?.CurrentValue;

            // The end date is set before subscribing to change events, so this initial adjustment
            // does not trigger the handlers below.
            SetEndDate(isMonthToMonth.GetValueOrDefault());
            // The async handler's task is dropped rather than awaited.
            EndDate.ValueChanged += (sender, endDate) => OnEndDateValueChanged(endDate).ConfigureAwait(false);
            IsMonthToMonth.ValueChanged += (sender, e) => OnIsMonthToMonthValueChanged(sender, e);

            // These snapshots reflect state after SetEndDate, and both nullable values must be
            // present or reading .Value throws.
            InitialIsMonthToMonth = IsMonthToMonth.CurrentValue.Value;

            InitialEndDate = EndDate.Value.Value;
        }

        /// <summary>
        /// Returns an inclusive month count from start to end, ignoring the day of the month.
        /// Example: start in June, end in May of the following year gives 12 + 5 - 6 + 1 = 12.
        /// Start and end in one month give 1. Returns null when either date has no value.
        /// </summary>
        private int? CalculateFullTerm()
        {
            int? fullTerm = null;

            if (EndDate?.Value.HasValue == true && StartDate?.Value.HasValue == true)
            {
                var monthDiff = ((EndDate?.Value.Value.Year - StartDate?.Value.Value.Year) * 12)
                    + EndDate?.Value.Value.Month - StartDate?.Value.Value.Month + 1;
                fullTerm = monthDiff;
            }

            return fullTerm;
        }
    }
}
