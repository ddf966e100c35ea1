/*
 * Builds the CRM service request for amending a recent renewal and sends the user through a
 * mandatory file-upload step before confirmation. InitializeAsync turns the rule-engine metadata
 * into validatable date, price and month-to-month properties, adds an end-of-month rule on the end
 * date, and wires change handlers between them. ExecuteContinueAsync navigates to the add-file
 * page and passes a callback that hands the translated texts to the inherited ConfirmAction. The
 * ServiceRequest property is rebuilt on each read from the current property values, with the
 * booking details serialised as an XML string.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.VirtualOfficeCrmJourneys;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// Amend recent renewal crm view model.
    /// </summary>
    public class AmendRecentRenewalCrmViewModel : AmendVirtualOfficeCrmBaseViewModel<BreAmendRecentRenewalCrmMetadata>
    {
        /// <inheritdoc />
        public AmendRecentRenewalCrmViewModel(INavigationService navigationService, INavigationStore navigationStore, IApiService apiManagerService, ITranslator translator, IBreMetadataFactory breMetadataFactory, IFormatSourceFactory formatSourceFactory, ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, apiManagerService, translator, breMetadataFactory, formatSourceFactory, telemetryService, dialogService)
        {
            // The title is set in the constructor, before InitializeAsync has run, so it is
            // available as soon as the view model exists.
            Title = Translator.Translate("AmendRecentRenewal");
        }

        /// <inheritdoc />
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.AmendRecentRenewalCrmEvent;

        /// <inheritdoc />
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ContactBribeTec;

        /// <inheritdoc />
        protected override ServiceRequest ServiceRequest => new ServiceRequest
        {
            Description = "Renewals/VO Amend Recent Renewal",
            RequesterEmail = ManagerService.User?.Email,
            LocationNumber = Context?.LocationNumber,
            ServiceRequestTypeName = "Renewals/VO Amend Recent Renewal",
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

        /// <summary>
        /// Gets the CRM XML content.
        /// </summary>
        private string CrmXmlContent
        {
            // A new XML string is produced on each read, so it always reflects the property values
            // at the moment ServiceRequest is built.
            get
            {
                // Get the adjusted end date for the XML content
                var actualEndDate = GetActualEndDate();


                // XElement writes a null value as an empty element, so a missing sale id, price or
                // employee id gives an empty tag such as <saleId />. The end date is passed as
                // string.Empty instead, giving <endDate></endDate>. DisableFormatting puts the
                // whole document on one line with no indentation.
                return new System.Xml.Linq.XDocument(
                    new System.Xml.Linq.XElement("root", 
                        new System.Xml.Linq.XElement("accounts", 
                            new System.Xml.Linq.XElement("item", 
                                new System.Xml.Linq.XElement("saleDetails",
                                    new System.Xml.Linq.XElement("item",
                                        new System.Xml.Linq.XElement("saleId",Agreement?.SaleId),
                                        new System.Xml.Linq.XElement("bookingDetails", 
                                            new System.Xml.Linq.XElement("item", 
                                                new System.Xml.Linq.XElement("startDate", StartDate?.Value?.ToString(ADateTimeFormatSource.GetFormat(GregorianFormatType.YearMonthDate))),
                                                new System.Xml.Linq.XElement("endDate", actualEndDate.HasValue ? actualEndDate.Value.ToString(ADateTimeFormatSource.GetFormat(GregorianFormatType.YearMonthDate)) : string.Empty),
                                                new System.Xml.Linq.XElement("monthToMonth", IsMonthToMonth?.CurrentValue),
                                                new System.Xml.Linq.XElement("overridePrice", OverridePrice?.Value),
                                                new System.Xml.Linq.XElement("renewalPrice", RenewalPrice?.Value),
                                                new System.Xml.Linq.XElement("salesOwner", ManagerService.User?.EmployeeId),
                                                new System.Xml.Linq.XElement("productTypeName", Agreement?.ProductTypeName)
                                            )
                                        )
                                    )
                                )
                            )
                        )
                    )
                ).ToString(System.Xml.Linq.SaveOptions.DisableFormatting);
            }
        }

        /// <inheritdoc />
        protected override async Task ExecuteContinueAsync()
        {
            // Any exception from setting the busy state, building the callback or navigating is
            // caught below. The user sees the recent-renewal error message and stays on this page.
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // The add-file page calls this action with its own navigation parameters. The
                // three texts given to ConfirmAction are the confirmation label, the success
                // message and the error message, in that order.
                var onCompleted = new Action<INavigationParameters>(p => ConfirmAction(p, Translator.Translate("LblRecentRenewalMessage"), Translator.Translate("RecentRenewalSuccessMessage"), Translator.Translate("RecentRenewalErrorMessage")));


                // isMandatory is true, so a file is required on the add-file page, and onCompleted
                // is how that page returns control here.
                var navigationParameters = new NavigationParameters
                {
                    { "agreement", Agreement },
                    { "contact", Contact },
                    { "isMandatory", true },
                    { "onCompleted", onCompleted },
                };

                // Awaiting this only covers the navigation itself. The onCompleted callback runs
                // later, after the user finishes on the add-file page.
                await NavigationService.NavigateAsync<AmendAgreementAddFileViewModel>(navigationParameters).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The failure is recorded in telemetry before the dialog is shown, so it is logged
                // even if the user never dismisses the message.
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("RecentRenewalErrorMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // Busy is cleared once navigation returns, not when the onCompleted callback
                // finishes.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        protected override async Task InitializeAsync(BreAmendRecentRenewalCrmMetadata breMetadata)
        {
            // The base initialisation runs first, so everything it sets up exists before the
            // properties below are assigned.
            await base.InitializeAsync(breMetadata).ConfigureAwait(false);
            
            // Both dates are converted with the same date format source, so they are parsed and
            // shown the same way.
            StartDate = breMetadata.StartDate.ToValidatableProperty(ADateTimeFormatSource);
            EndDate = breMetadata.EndDate.ToValidatableProperty(ADateTimeFormatSource);

          
            // The end date gets an extra rule: it must be the last day of a month.
            EndDate.AddRule(new LastDayOfTheMonthValidationRule<DateTime?>
            {
                ValidationMessage = Translator.Translate("EndDateLastDayErrorMessage")
            });
            
            // IsMonthToMonth is taken directly from the metadata and not wrapped, unlike the dates
            // and prices.
            IsMonthToMonth = breMetadata.IsMonthToMonth;
            RenewalPrice = breMetadata.RenewalPrice.ToValidatableProperty();
            OverridePrice = breMetadata.OverridePrice.ToValidatableProperty();

            // Editing the override price copies it into RenewalPrice and re-evaluates whether
            // Continue can run. The XML therefore carries the same value in overridePrice and
            // renewalPrice after any edit.
            OverridePrice.ValueChanged += (sender,e) =>
            {
                RenewalPrice.Value = OverridePrice.Value;
                ContinueCommand?.ChangeCanExecute();
            };

            // SetEndDate runs before the ValueChanged handlers below are attached, so anything it
            // changes does not reach those handlers.
            SetEndDate(IsMonthToMonth?.CurrentValue ?? false);
            // The handler starts OnEndDateValueChanged but does not await the task it returns.
            EndDate.ValueChanged += (sender, endDate) => OnEndDateValueChanged(endDate).ConfigureAwait(false);
            // Month-to-month changes are forwarded with the original sender and arguments.
            IsMonthToMonth.ValueChanged += (sender, e) => OnIsMonthToMonthValueChanged(sender, e);

            // Store the initial values for comparison
            InitialIsMonthToMonth = IsMonthToMonth.CurrentValue.Value;
            // These baselines are captured after SetEndDate, so they reflect its result. Nullable
            // .Value requires both values to be set here; otherwise it throws
            // InvalidOperationException.
            InitialEndDate = EndDate.Value.Value;
        }
    }
}
