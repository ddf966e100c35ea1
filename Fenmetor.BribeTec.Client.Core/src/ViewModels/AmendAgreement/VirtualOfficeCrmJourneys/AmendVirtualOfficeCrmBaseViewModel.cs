/*
 * Base view model for virtual office agreement amendment journeys that end in a CRM service
 * request. It holds the renewal price, override price and month-to-month flag, and validates them
 * together with the inherited start and end dates. It keeps the end date in step with the
 * month-to-month flag. ConfirmAction builds a from/to confirmation dialog. The dialog's confirm
 * command runs ExecuteConfirmCommandAsync, which sends the ServiceRequest property, plus the
 * uploaded file if there is one, and navigates back when it succeeds. The constructor requests the
 * CRM ticket reference values by name.
 */
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.VirtualOfficeCrmJourneys
{
    public class AmendVirtualOfficeCrmBaseViewModel<T> : AmendAgreementBaseCrmViewModel<T>
        where T : BreAmendAgreementBaseCrmMetadata
    {
        #region Fields
        /// <summary>
        /// Set by ConfirmAction from the "uploadedDocument" navigation parameter and read later by
        /// ExecuteConfirmCommandAsync to attach its single file.
        /// </summary>
        protected FileFieldMetaData _document;
        private ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> _renewalPrice;
        private ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> _overridePrice;
        private BreBoolFieldProperty _isMonthToMonth;

        #endregion
        public AmendVirtualOfficeCrmBaseViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService apiManagerService,
            ITranslator translator,
            IBreMetadataFactory breMetadataFactory,
            IFormatSourceFactory formatSourceFactory,
            ITelemetryService telemetryService,
            IDialogService dialogService) : base(navigationService, navigationStore, apiManagerService, null, translator, null, breMetadataFactory, formatSourceFactory, telemetryService, dialogService)
        {
            Category = CategoryType.Journey;
            // Called from the base-class constructor, so it runs before the constructor body of
            // any derived class.
            FetchRenewalsKeyReferenceTypes();
        }

        #region Overrides
        public override TelemetryEventId TelemetryEventId { get; }

        public override TelemetryRootEventId TelemetryRootEventId { get; }
        #endregion
        #region Property fields declarations here
        public BreBoolFieldProperty IsMonthToMonth
        {
            get => _isMonthToMonth;
            set => SetProperty(ref _isMonthToMonth, value);
        }

        public ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> RenewalPrice
        {
            get => _renewalPrice;
            set => SetProperty(ref _renewalPrice, value);
        }

        /// <summary>
        /// The handler is removed before SetProperty, while OverridePrice still refers to the old
        /// value, and added after it to the new value. Only the current instance then drives
        /// ContinueCommand, and a replaced instance no longer calls back into this view model.
        /// </summary>
        public ValidatableBreProperty<BreCurrencyFieldProperty, decimal?> OverridePrice
        {
            get => _overridePrice;
            set
            {
                if (OverridePrice != null)
                {
                    OverridePrice.IsValidChanged -= ValidatableProperty_IsValidChanged;
                }

                if (SetProperty(ref _overridePrice, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }

                if (OverridePrice != null)
                {
                    OverridePrice.IsValidChanged += ValidatableProperty_IsValidChanged;
                }
            }
        }
        #endregion

        protected bool InitialIsMonthToMonth { get; set; }
        protected DateTime InitialEndDate { get; set; }
        protected virtual ServiceRequest ServiceRequest { get; }

        /// <summary>
        /// Every part must be non-null and valid. An invalid end date is accepted only while
        /// month-to-month is true. Example: valid start, invalid end, month-to-month on, both
        /// prices valid gives true. The same case with month-to-month off gives false.
        /// </summary>
        protected override bool Validate()
        {
            return StartDate?.PeekIsValid() == true
                && (EndDate?.PeekIsValid() == true || IsMonthToMonth?.CurrentValue == true)
                && RenewalPrice?.PeekIsValid() == true
                && (OverridePrice?.PeekIsValid() == true);
        }

        protected void FetchRenewalsKeyReferenceTypes()
        {
            // The reference values are requested by these exact display names.
            FetchCrmTicketCategory("New Agreements");
            FetchCrmTicketSubCategory("Renewals");
            FetchCrmTicketSource("Internal System");
            FetchCrmTicketSubSource("Centre Portal (R-Zone)");
        }

        /// <summary>
        /// When month-to-month is on, the flag's display name replaces the date. With the flag off
        /// and no end date, the result is null, which string concatenation turns into empty text in
        /// the dialog lines.
        /// </summary>
        protected string GetEndDateDescription(bool isMonthToMonth, DateTime? endDate)
            => isMonthToMonth
               ? IsMonthToMonth.DisplayName
               : (endDate.HasValue ? endDate.Value.ToString(ADateTimeFormatSource.GetFormat()) : null);

        /// <summary>
        /// Any watched property whose validity changes makes ContinueCommand re-check whether it
        /// can run.
        /// </summary>
        protected override void ValidatableProperty_IsValidChanged(object sender, EventArgs e)
        {
            ContinueCommand?.ChangeCanExecute();
        }

        /// <summary>
        /// Month-to-month is switched on automatically when the flag is visible and the end date
        /// falls within three months after the start date. Example: start on the 10th of a month,
        /// end on the 5th three months later, which is inside the limit of the 10th, so the flag is
        /// set.
        /// </summary>
        protected async Task OnEndDateValueChanged(DateTime? endDate)
        {
            bool canSetIsMonthToMonth = IsMonthToMonth?.IsVisible == true;
            // If the start date has no value, the lifted >= comparison is false, and && stops
            // before StartDate.Value.Value is read.
            if (canSetIsMonthToMonth && endDate.HasValue && endDate >= StartDate.Value && endDate <= StartDate.Value.Value.AddMonths(3))
            {
                IsMonthToMonth.CurrentValue = true;
            }

            ContinueCommand?.ChangeCanExecute();
        }

        protected async void OnIsMonthToMonthValueChanged(object sender, ValueChangedEventArgs<bool?> e)
        {
            // A null new value counts as not month-to-month.
            bool isMonthToMonth = e.NewValue ?? false;
            SetEndDate(isMonthToMonth);
            ContinueCommand?.ChangeCanExecute();
        }

        /// <summary>
        /// Switching month-to-month on locks the end date, skips its validation and clears any
        /// value. Switching it off unlocks the field and turns validation back on, but a cleared
        /// date is not restored.
        /// </summary>
        protected void SetEndDate(bool isMonthToMonth)
        {
            if (isMonthToMonth)
            {
                EndDate.Rules.IsEditable = false;
                EndDate.BypassValidation = true;
                if (EndDate?.Value != null)
                {
                    EndDate.Value = null;
                }
            }
            else
            {
                EndDate.Rules.IsEditable = true;
                EndDate.BypassValidation = false;
            }
        }

        protected async Task ConfirmAction(INavigationParameters parameters, string message, string successMessage, string errorMessage)
        {
            try
            {
                parameters.TryGetValue("uploadedDocument", out _document);

                // The dialog and its From text are built once, from the initial month-to-month
                // flag and end date and from StartDate.Rules.CurrentValue. The To text below is
                // rebuilt on each call from the values as they are now.
                if (AmendAgreementConfirmationDialogViewModel == null)
                {
                    AmendAgreementConfirmationDialogViewModel = new AmendAgreementConfirmationDialogViewModel();
                    // Confirm is disabled while IsBusy is true.
                    AmendAgreementConfirmationDialogViewModel.ConfirmCommand = new AsyncCommand(() => ExecuteConfirmCommandAsync(successMessage, errorMessage), () => !IsBusy);
                    AmendAgreementConfirmationDialogViewModel.ConfirmationMessage = string.Format(message, Agreement.Title);
                    AmendAgreementConfirmationDialogViewModel.From = Agreement?.ProductTypeName
                           + " - "
                           + StartDate.Rules.CurrentValue.Value.ToString(ADateTimeFormatSource.GetFormat())
                           + " - "
                           + GetEndDateDescription(InitialIsMonthToMonth, InitialEndDate);
                }

                // Shows product type, start date, end date or month-to-month label, and the
                // override price formatted with its currency and decimal count. A missing start
                // date or price throws, and the catch below handles it.
                AmendAgreementConfirmationDialogViewModel.To = Agreement?.ProductTypeName
                           + " - "
                           + StartDate.Value.Value.ToString(ADateTimeFormatSource.GetFormat())
                           + " - "
                           + GetEndDateDescription(IsMonthToMonth.CurrentValue.Value, EndDate?.Value)
                           + ", "
                           + OverridePrice.Rules.Currency.FormatValue(OverridePrice.Value.Value, OverridePrice.Rules.NumberOfDecimals);
                AmendAgreementConfirmationDialogViewModel.CrmTicketInfo = Translator.Translate("LblCrmTicketView");
                NavigationService.TryDisplayDialogWithContent("thl-warning", Translator.Translate("LblConfirm"), AmendAgreementConfirmationDialogViewModel);
            }
            catch (Exception ex)
            {
                // errorMessage is used as a translation key here. The finally block clears busy
                // whether or not this path ran.
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate(errorMessage), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Busy is set on the page view model current at that moment, because this dialog is popped
        /// right afterwards.
        /// </summary>
        protected async Task ExecuteConfirmCommandAsync(string successMessage, string errorMessage)
        {
            try
            {
                if (NavigationService.CurrentViewModel is ISetMeBusy currentViewModel)
                {
                    await currentViewModel.SetMeBusy(true).ConfigureAwait(false);
                }

                await NavigationService.PopDialog().ConfigureAwait(false);

                // ServiceRequest is always first, and the uploaded file, if any, follows it.
                List<object> requestData = new List<object> { ServiceRequest };
                if (this._document?.FileValue?.Value?.SingleFile != null)
                {
                    requestData.Add(this._document.FileValue.Value.SingleFile);
                }
                var result = await ManagerService.CreateCrmServiceRequest(requestData).ConfigureAwait(false);
                // A false result shows the generic error and returns without navigating back, so
                // the user stays on the form.
                if (!result)
                {
                    // errorMessage is logged as the exception text, while the user sees the
                    // generic ErrorOccurred message.
                    Telemetry.TrackError(new Exception(errorMessage));
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }

                // successMessage is shown as given, without translation, unlike the labels around
                // it.
                await DialogService.DisplayMessage(Translator.Translate("Success"), successMessage, Translator.Translate("Ok")).ConfigureAwait(false);
                await NavigationService.NavigateBackTo<NavigationItemViewModel>().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // CurrentViewModel is read again here, so after a successful back-navigation this
                // clears busy on whichever view model is current at that point.
                if (NavigationService.CurrentViewModel is ISetMeBusy currentViewModel)
                {
                    await currentViewModel.SetMeBusy(false).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// For month-to-month, the end date is the day before the start date's calendar date five
        /// years later. A start in year N gives the day before that date in year N+5. A missing
        /// start date gives null.
        /// </summary>
        protected DateTime? GetActualEndDate()
        {
            return IsMonthToMonth?.CurrentValue == true
                ? StartDate?.Value?.AddYears(5).AddDays(-1)
                : EndDate?.Value;
        }
    }
}
