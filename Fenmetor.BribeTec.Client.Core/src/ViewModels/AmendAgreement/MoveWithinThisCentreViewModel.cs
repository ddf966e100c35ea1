/*
 * Drives the move of an agreement to another unit in the same centre. InitializeAsync loads the
 * metadata and subscribes to changes of start date and all-inclusive; each such change, and a
 * change of unit, reprices the move through the API. A successful response updates the prices and
 * becomes LastAgreementPriceRequest, which is the base for the next request; a failed one puts the
 * changed field back. IsAgreementPriceCalculating keeps calculations from overlapping. Continue
 * opens a confirmation dialog, and CreateOrder and UpdateOrder write the chosen requester, dates
 * and price into the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Dto;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class MoveWithinThisCentreViewModel : AmendAgreementBaseViewModel<BreMoveWithinThisCentreMetadata>
    {
        /// <summary>
        /// Calculated move price, re-created from metadata rules in InitializeAsync and overwritten
        /// by every successful price calculation.
        /// </summary>
        private ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> _movePrice;
        private List<Requester> _moveRequesters;
        private Requester _selectedMoveRequester;
        /// <summary>
        /// Start date captured at the end of InitializeAsync; it is the PreviousStartDate of the
        /// first price request only.
        /// </summary>
        private DateTime _initialStartDate;

        public MoveWithinThisCentreViewModel(INavigationService navigationService, INavigationStore navigationStore, IApiService apiManagerService, IToastMessageHelper toastMessageHelper, ITranslator translator, IConfiguration configuration, IBreMetadataFactory breMetadataFactory, IFormatSourceFactory formatSourceFactory, IUsersService usersService, ITelemetryService telemetryService, IDialogService dialogService)
            : base(navigationService, navigationStore, apiManagerService, toastMessageHelper, translator, configuration, breMetadataFactory, formatSourceFactory, usersService, telemetryService, dialogService)
        {
            Title = Translator.Translate("MoveWithinThisCentre");
            Category = CategoryType.Retention;

            // RequesterValue holds the AgreementInitiationType as an int, so it can be matched
            // against the metadata value and copied into the order's AgreementSourceId.
            MoveRequesters = new List<Requester>
            {
                new Requester { RequesterName = Translator.Translate("CustomerInitiated"), RequesterValue = (int)AgreementInitiationType.CustomerInitiated },
                new Requester { RequesterName = Translator.Translate("CentreInitiated"), RequesterValue = (int)AgreementInitiationType.CentreInitiated }
            };
            AgreementSaleTypeId = AgreementSaleType.Move;
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.RetentionMoveVM_Loaded;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.MoveWithinBuilding;

        public List<Requester> MoveRequesters
        {
            get
            {
                return _moveRequesters;
            }

            set
            {
                SetProperty(ref _moveRequesters, value);
            }
        }

        public ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> MovePrice
        {
            get
            {
                return _movePrice;
            }

            set
            {
                if (MovePrice != null)
                {
                    MovePrice.IsValidChanged -= ValidatableProperty_IsValidChanged; // to prevent subscribing multiple times
                }

                // ContinueCommand is refreshed only when the instance really changed.
                if (SetProperty(ref _movePrice, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }

                // Resubscribes even when SetProperty returned false, because the handler was
                // removed above, so the current instance always keeps one subscription.
                if (MovePrice != null)
                {
                    MovePrice.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }

        public Requester SelectedMoveRequester
        {
            get
            {
                return _selectedMoveRequester;
            }

            set
            {
                if (SetProperty(ref _selectedMoveRequester, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        protected override async Task InitializeAsync(BreMoveWithinThisCentreMetadata breMetadata)
        {
            await base.InitializeAsync(breMetadata);

            // Goes through the setter so the new property's IsValidChanged is hooked up.
            MovePrice = breMetadata.MovePrice.ToValidatableProperty();

            // A stored value that matches neither requester leaves the selection null, which keeps
            // Validate false.
            if (breMetadata.MoveRequester.CurrentValue != null)
            {
                SelectedMoveRequester = MoveRequesters.FirstOrDefault(x => x.RequesterValue == breMetadata.MoveRequester.CurrentValue);
            }

            // Handlers are attached after the base initialization has been awaited, so values set
            // during it do not trigger a price calculation.
            StartDate.ValueChanged += async (sender, startDate) => await OnStartDateValueChanged().ConfigureAwait(false);
            IsAllInclusive.ValueChanging += OnIsAllInclusiveValueChanging;
            // The caller name tells CalculateRenewalPrice which request field to update and which
            // field to restore on failure.
            IsAllInclusive.ValueChanged += async (sender, e) => await CalculateRenewalPrice(nameof(IsAllInclusive)).ConfigureAwait(false);

            // The agreement's current unit. It is the PreviousInventory of the first request and
            // the fallback product type in CheckIsAllInclusiveAvailable.
            InitialInventory = new InventorySelection()
            {
                InventoryId = Agreement.InventoryId,
                InventoryName = Agreement.InventoryDescription,
                ProductTypeId = Agreement.ProductTypeId,
                ProductTypeDescripton = Agreement.ProductTypeName
            };

            // Without an existing order the user must pick a new unit; until then both Validate
            // and ValidateMoveCalculatePrice return false.
            if (Order == null)
            {
                SelectedInventory = null;
            }

            // Both values must be non-null here, since .Value on a null nullable throws.
            _initialStartDate = StartDate.Value.Value;
            InitialIsAllInclusive = IsAllInclusive.CurrentValue.Value;
        }

        protected override bool CheckIsAllInclusiveAvailable()
        {
            // True only if an offer matches the product type of the selected unit, or of the
            // initial unit when none is selected, and that offer is both an internal move and
            // all-inclusive.
            return LocationOffers.Any(
                offer => offer.ProductTypeId == (SelectedInventory ?? InitialInventory).ProductTypeId &&
                         offer.SaleTypeInternalMove &&
                         offer.IsAllInclusive);
        }

        protected override Task SetIsBusy(bool busy)
        {
            // Button states are refreshed after the busy flag changes. The continue and confirm
            // commands are updated on the main thread because the continuation may run on a worker
            // thread.
            return base.SetIsBusy(busy)
                .ContinueWith(task =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ContinueCommand?.ChangeCanExecute();
                        AmendAgreementConfirmationDialogViewModel?.ConfirmCommand?.ChangeCanExecute();
                    });
                });
        }

        protected override async Task CalculateRenewalPrice(string callerName)
        {
            AgreementPriceRequest request = null;

            // A change that arrives while a calculation runs is dropped, not queued.
            if (IsAgreementPriceCalculating)
            {
                return;
            }

            try
            {
                // Returning here still runs the finally block, which clears the flag and the busy
                // state.
                if (!ValidateMoveCalculatePrice())
                {
                    return;
                }

                await SetIsBusy(true).ConfigureAwait(false);

                IsAgreementPriceCalculating = true;

                // The first calculation builds the request from the agreement and the initial
                // values. Later ones clone the last successful request and change only the field
                // named by callerName.
                request = LastAgreementPriceRequest == null ?
                        CreateAgreementPriceRequest() :
                        CreateAgreementPriceRequestFromPreviousRequest(callerName);
                AgreementPriceResponseDto agreementPriceResponseDto = await ManagerService.CalculateAgreementPrice(request.ToDto()).ConfigureAwait(false);

                // Turns a server-side error into an exception, so it takes the same path of
                // rollback and error dialog.
                if (!string.IsNullOrEmpty(agreementPriceResponseDto.ErrorMessage))
                {
                    throw new Exception("Error occurred during price calculation. " + agreementPriceResponseDto.ErrorMessage);
                }

                AgreementPriceResponse agreementPriceResponse = AgreementPriceResponse.FromDto(agreementPriceResponseDto);

                if (agreementPriceResponse != null)
                {
                    // The minimum is set on the rules before OverridePrice is rebuilt from them,
                    // so the new property validates against it. With a minimum of 80 and a renewal
                    // price of 100, both prices show 100 and an override below 80 fails
                    // validation.
                    OverridePrice.Rules.MinValue = agreementPriceResponse.MinimumPrice;
                    OverridePrice = OverridePrice.Rules.ToValidatableProperty();
                    MovePrice.Value = agreementPriceResponse.RenewalPrice;
                    OverridePrice.Value = agreementPriceResponse.RenewalPrice;
                    PricingLogId = agreementPriceResponseDto.PricingLogId;
                    CommissionTerms = agreementPriceResponse.CommissionTerms;

                    // Stored only on success, so the next clone starts from the last state that
                    // was priced.
                    LastAgreementPriceRequest = request;
                }
            }
            catch (Exception exception)
            {
                // Restores the previous value of the field that triggered the call. For the first
                // request that is the initial value; later it is the last priced value. The flag
                // is still set here, so any recalculation these resets trigger before the finally
                // block runs stops at the guard.
                if (request != null && callerName == nameof(StartDate))
                {
                    StartDate.Value = request.PreviousStartDate;
                }
                else if (request != null && callerName == nameof(SelectedInventory))
                {
                    SelectedInventory = request.PreviousInventory;
                }
                else if (request != null && callerName == nameof(IsAllInclusive))
                {
                    IsAllInclusive.CurrentValue = request.PreviousIsAllInclusive;
                }

                Telemetry.TrackError(exception);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("CalculateRenewalPriceError"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                IsAgreementPriceCalculating = false;
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        protected override AgreementPriceRequest PrepareAgreementPriceRequestFromPreviousRequest(
            AgreementPriceRequest request)
        {
            // The clone's previous fields take the last priced start date and all-inclusive flag,
            // so a later failure rolls back to them. PreviousInventory is not shifted and keeps
            // what the earlier request carried.
            AgreementPriceRequest clonedRequest = (AgreementPriceRequest)request.Clone();
            clonedRequest.PreviousStartDate = clonedRequest.StartDate;
            clonedRequest.PreviousIsAllInclusive = clonedRequest.IsAllInclusive;
            return clonedRequest;
        }

        protected override bool Validate()
        {
            // A null property counts as invalid, because null?.Validate() == true is false.
            return StartDate?.Validate() == true &&
                   OverridePrice?.Validate() == true &&
                   MovePrice?.Validate() == true &&
                   SelectedInventory != null &&
                   SelectedMoveRequester != null;
        }

        protected override async Task ExecuteContinueAsync()
        {
            // Blocks the move when the new start falls on the agreement's current start day (only
            // the date part is compared), either when there is no order yet or when the agreement
            // has a previous booking id.
            if ((Order == null || !string.IsNullOrEmpty(Agreement?.PreviousBookingId)) &&
                Agreement.StartDateTime.Date == StartDate.Value.Value.Date)
            {
                await DialogService.DisplayMessage(
                    Translator.Translate("ErrorLabel"),
                    Translator.Translate("MoveWithinThisCenterDateErrorMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);
                return;
            }

            // The dialog model is built once and reused. From describes the original agreement and
            // is set only then, while To is rebuilt on every continue.
            if (AmendAgreementConfirmationDialogViewModel == null)
            {
                AmendAgreementConfirmationDialogViewModel = new AmendAgreementConfirmationDialogViewModel();
                // Confirm can run only while not busy; SetIsBusy refreshes this state.
                AmendAgreementConfirmationDialogViewModel.ConfirmCommand = new AsyncCommand(
                    () => ExecuteConfirmCommandAsync(
                        Translator.Translate("MoveWithinCentreSuccessMessage"),
                        Translator.Translate("MoveWithinCentreErrorMessage"),
                        Translator.Translate("MoveWithinCentreTimeoutMessage")),
                    () => !IsBusy);
                AmendAgreementConfirmationDialogViewModel.ConfirmationMessage = Translator.Translate("LblMovePriceMessage");
                AmendAgreementConfirmationDialogViewModel.From = $" {Agreement.Title}, {Agreement.StartDateTime.ToString(ADateTimeFormatSource.GetFormat())} - {GetEndDateDescription(IsMonthToMonth.CurrentValue.Value, GetActualEndDate())}, {Agreement.FormattedPrice}";
                AmendAgreementConfirmationDialogViewModel.ExecuteSelectUserCommandAsync =
                    new AsyncCommand(NavigateToUserSelectionPageAsync);
            }

            // Shows the override price, formatted with the currency and number of decimals from
            // its rules, not MovePrice.
            AmendAgreementConfirmationDialogViewModel.To =
                $" {SelectedInventory.ProductTypeDescripton} {SelectedInventory.InventoryName}, {StartDate.Value.Value.ToString(ADateTimeFormatSource.GetFormat())} - {GetEndDateDescription(IsMonthToMonth.CurrentValue.Value, GetActualEndDate())}, {OverridePrice.Rules.Currency.FormatValue(OverridePrice.Value.Value, OverridePrice.Rules.NumberOfDecimals)}";
            AmendAgreementConfirmationDialogViewModel.SelectedUser = SelectedUser;

            NavigationService.TryDisplayDialogWithContent(
                               "thl-warning",
                               Translator.Translate("LblConfirm"),
                               AmendAgreementConfirmationDialogViewModel);
        }

        protected override OrderDto CreateOrder()
        {
            var order = base.CreateOrder();
            order.AgreementSaleTypeId = (int)AgreementSaleType.Move;
            order.SaleTypeId = 3000;
            // Relies on a selected requester, which Validate requires.
            order.AgreementSourceId = SelectedMoveRequester.RequesterValue;
            // The move keeps the agreement's existing end date.
            order.EndDate = Agreement.EndDateTime;

            // The proposed price is the calculated MovePrice, not the override. The base order
            // must have at least one inventory instance, or this throws.
            order.InventoryInstances.FirstOrDefault().ProposedPrice = MovePrice.Value.Value;
            return order;
        }

        protected override void UpdateOrder()
        {
            // Set before the base update runs, so that update sees the chosen start date.
            Order.StartDate = StartDate.Value.Value;
            base.UpdateOrder();
        }

        protected override async Task ShowMoveInitiationWarningDialog()
        {
            // A customer-initiated move priced below the current agreement gives the decrease
            // warning. Other customer-initiated moves get the no-free-rent warning, including a
            // null override price, because a null comparison is false. Centre-initiated moves get
            // the retainer warning.
            if (SelectedMoveRequester.RequesterValue == (int)AgreementInitiationType.CustomerInitiated && OverridePrice.Value < Agreement.Price)
            {
                await DialogService.DisplayMessage(Translator.Translate("LblWarning"), Translator.Translate("DecreaseOfContractMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            else if (SelectedMoveRequester.RequesterValue == (int)AgreementInitiationType.CustomerInitiated)
            {
                await DialogService.DisplayMessage(Translator.Translate("LblWarning"), Translator.Translate("NoFreeRentPromotionMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            else
            {
                await DialogService.DisplayMessage(Translator.Translate("LblWarning"), Translator.Translate("RetainerAndRestorationFeeMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
        }

        protected override DateTime? GetActualEndDate()
        {
            // For a month-to-month agreement the end is the agreement start plus five years minus
            // one day: a start on the first of January gives the thirty-first of December four
            // years later.
            if (IsMonthToMonth?.CurrentValue.HasValue == true && IsMonthToMonth.CurrentValue.Value)
            {
                var endDate = Agreement?.StartDateTime;
                return endDate?.AddYears(5).AddDays(-1);
            }

            // Otherwise the explicit end date, which may be null; callers that use .Value need it
            // set.
            return EndDate?.Value;
        }

        private async Task OnStartDateValueChanged()
        {
            await CalculateRenewalPrice(nameof(StartDate)).ConfigureAwait(false);
        }

        private bool ValidateMoveCalculatePrice()
        {
            // Pricing needs only a valid start date and a unit; the requester and the prices are
            // checked later by Validate.
            return StartDate?.Validate() == true &&
                   SelectedInventory != null;
        }

        private AgreementPriceRequest CreateAgreementPriceRequest()
        {
            // The location is the same on both sides because the move stays in this centre. Both
            // end dates come from GetActualEndDate, whose .Value throws when it returns null.
            return new AgreementPriceRequest()
            {
                PricingLogId = null,
                AgreementSaleTypeId = (int)AgreementSaleTypeId,
                BookingId = Agreement.BookingId,
                PreviousLocationNumber = Agreement.LocationNumber,
                LocationNumber = Agreement.LocationNumber,
                AccountId = Context?.SelectedAccount?.Id,
                ContactId = Contact?.Id,
                PreviousStartDate = _initialStartDate,
                StartDate = StartDate.Value.Value,
                PreviousInventory = InitialInventory,
                Inventory = SelectedInventory,
                PreviousIsMonthToMonth = InitialIsMonthToMonth,
                IsMonthToMonth = IsMonthToMonth.CurrentValue.Value,
                PreviousIsAllInclusive = InitialIsAllInclusive,
                IsAllInclusive = IsAllInclusive.CurrentValue.Value,
                PreviousEndDate = GetActualEndDate().Value,
                EndDate = GetActualEndDate().Value,
            };
        }

        private AgreementPriceRequest CreateAgreementPriceRequestFromPreviousRequest(string callerName)
        {
            AgreementPriceRequest request = PrepareAgreementPriceRequestFromPreviousRequest(LastAgreementPriceRequest);
            // Passes the pricing log id of the last response along with the new request.
            request.PricingLogId = PricingLogId;
            if (callerName == nameof(StartDate))
            {
                request.StartDate = StartDate.Value.Value;
            }
            else if (callerName == nameof(SelectedInventory))
            {
                request.Inventory = SelectedInventory;
            }
            else if (callerName == nameof(IsAllInclusive))
            {
                // A null all-inclusive value is sent as false. A caller name matching none of
                // these branches leaves the cloned values unchanged.
                request.IsAllInclusive = IsAllInclusive.CurrentValue.GetValueOrDefault();
            }

            return request;
        }
    }
}
