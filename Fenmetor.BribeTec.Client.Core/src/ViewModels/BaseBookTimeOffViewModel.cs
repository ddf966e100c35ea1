/*
 * Abstract base view model for booking time off. It holds an AbsenceRequest and turns its days
 * into a requested amount, in days or hours, depending on the unit type taken from the associated
 * or default entitlement. It exposes that entitlement's day totals and can record today's employee
 * status as sick or leave. Subclasses supply the selected reason, both entitlements and the
 * booking step itself.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public abstract class BaseBookTimeOffViewModel : BaseViewModel
    {
        private AbsenceRequest _absenceRequest;
        private string _validationMessage;

        /// <summary>
        /// The request is written to the backing field directly, so no change notification is
        /// raised during construction.
        /// </summary>
        public BaseBookTimeOffViewModel(
            INavigationService navigationService,
            Fenmetor.BribeTec.Client.Services.INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITimeOffService timeOffService,
            IDialogService dialogService,
            AbsenceRequest absenceRequest,
            ITranslator translatorService,
            ITelemetryService telemetryService) : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            Title = Translator.Translate("BookTimeOff");
            Category = CategoryType.CatalogCategories;
            TimeOffService = timeOffService;
            _absenceRequest = absenceRequest;
        }

        /// <summary>
        /// Last fallback for UnitType, used only when neither entitlement yields a non-null unit
        /// type.
        /// </summary>
        public string InitalUnitType { get; set; }

        public AsyncCommand BookTimeOffCommand { get; set; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.BookTimeOffScreen;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.BookTimeOffEvent;

        /// <summary>
        /// The unit check ignores case, so "D" or "d" gives RequestedDays, "H" or "h" gives
        /// RequestedHours, and any other unit gives 0. An exception while computing the value, such
        /// as from a null request, is sent to telemetry and 0 is returned.
        /// </summary>
        public float Requested
        {
            get
            {
                try
                {
                    switch (UnitType?.ToLowerInvariant())
                    {
                        case "d":
                            return RequestedDays;
                        case "h":
                            return RequestedHours;
                        default:
                            return 0;
                    }
                }
                catch (Exception e)
                {
                    Telemetry.TrackError(e);
                }

                return 0;
            }
        }

        public string UnitType
        {
            get
            {
                // A blank but non-null unit on the associated entitlement stops the ?? chain and
                // becomes "D" below. For example, with no associated entitlement and a default of
                // "H", the result is "H".
                var unitType = AssociatedAbsenceEntitlement?.UnitType
                               ?? DefaultAbsenceEntitlement?.UnitType
                               ?? InitalUnitType;
                return string.IsNullOrWhiteSpace(unitType) ? "D" : unitType;
            }
        }

        public string ValidationMessage
        {
            get => _validationMessage;
            set => SetProperty(ref _validationMessage, value);
        }

        public AbsenceRequest AbsenceRequest
        {
            get => _absenceRequest;
            set => SetProperty(ref _absenceRequest, value);
        }

        /// <summary>
        /// These three values are always in days, whatever UnitType is, and are 0 when there is no
        /// associated entitlement.
        /// </summary>
        public float Remaining => AssociatedAbsenceEntitlement?.RemainingDays ?? 0;
        public float Total => AssociatedAbsenceEntitlement?.TotalDays ?? 0;
        public float Booked => AssociatedAbsenceEntitlement?.BookedDays ?? 0;

        public abstract AbsenceReason SelectedTimeOffReason { get; set; }

        public abstract EmployeeTimeOffSummary AssociatedAbsenceEntitlement { get; }

        public abstract EmployeeTimeOffSummary DefaultAbsenceEntitlement { get; }

        protected abstract Task ExecuteBookTimeOff();

        protected ITimeOffService TimeOffService { get; }

        /// <summary>
        /// Non-working days are skipped, and each AM and each PM half counts 0.5. For example, 3
        /// working days with AM on all three and PM on two give 1.5 + 1.0 = 2.5.
        /// </summary>
        protected float RequestedDays => _absenceRequest.Days.Where(x => x.IsWorkingDay).Count(x => x.AM) * 0.5f + _absenceRequest.Days.Where(x => x.IsWorkingDay).Count(x => x.PM) * 0.5f;
        /// <summary>
        /// Unlike RequestedDays, this sums TotalHours over every day, working or not.
        /// </summary>
        protected float RequestedHours => (float)_absenceRequest.Days.Sum(x => x.TotalHours);

        public async Task SubmitDailyStatus()
        {
            // if there is already a status for the user for this day, we must update it
            var dailyStatus = await ManagerService.GetEmployeeStatus(DateTime.Now).ConfigureAwait(false);

            // The lookup uses DateTime.Now, but a new record is dated DateTime.Today.
            // AbsenceRequest.Reason must be non-null here, because its Type picks "SICK" for "SCK"
            // and "LEAVE" otherwise.
            if (dailyStatus is null)
            {
                dailyStatus = new EmployeeDayStatus
                {
                    StatusDate = DateTime.Today,
                    DayStatus = new PublicKeyValuePair
                    {
                        Description = AbsenceRequest.Reason.Type == "SCK" ? "SICK" : "LEAVE"
                    },
                    DayStatusId = null
                };
                // A missing status is created with Register, and an existing one is changed with
                // Update below. Both paths send only a Description with DayStatusId cleared.
                await ManagerService.RegisterEmployeeStatus(dailyStatus).ConfigureAwait(false);
            }
            else
            {
                dailyStatus.DayStatus = new PublicKeyValuePair
                {
                    Description = AbsenceRequest.Reason.Type == "SCK" ? "SICK" : "LEAVE"
                };
                dailyStatus.DayStatusId = null;

                await ManagerService.UpdateEmployeeStatus(dailyStatus).ConfigureAwait(false);
            }
        }
	}
}
