/*
 * Shows the signed-in user's World Key PIN or requests a new one, depending on which key the
 * navigation parameters carry. The chosen mode sets the title and the telemetry event id and then
 * runs one loader. Each loader fetches a pin assignment from the manager service for the user's
 * employee and home center ids, keeping the busy flag raised meanwhile. Both pass the result to
 * SetWorldKeyPin, which converts it and publishes the PIN on the main thread. Awaits use
 * ConfigureAwait(false), so continuations may leave the UI thread, which is why the property is
 * set through the main-thread dispatcher.
 */
using System;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class WorldKeyPinViewModel : BaseViewModel
    {
        private string _worldKeyPIN;

        /// <summary>
        /// Set per mode in OnNavigatedToAsync and reported through TelemetryEventId.
        /// </summary>
        private TelemetryEventId _telemetryEventId;

        public WorldKeyPinViewModel(INavigationService navigationService, INavigationStore navigationStore, IApiService managerService, IToastMessageHelper toastMessageHelper,
            IDialogService dialogService, ITranslator translatorService, ITelemetryService telemetryService) :
            base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            Category = CategoryType.Host;

            // The synchronous command starts back navigation and does not await the returned task.
            CloseCommand = new Xamarin.Forms.Command(() => ExecuteCloseCommand().ConfigureAwait(false));
        }

        public Xamarin.Forms.Command CloseCommand { get; }

        public override TelemetryEventId TelemetryEventId => _telemetryEventId;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.WorlKeyPin;

        public string WorldKeyPin
        {
            get => _worldKeyPIN;
            set => SetProperty(ref _worldKeyPIN, value);
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            // "viewWorldKeyPin" is checked first; if neither key is present, nothing is loaded and
            // the title stays unchanged.
            if (navigationParameters.ContainsKey("viewWorldKeyPin"))
            {
                Title = Translator.Translate("ViewMyWorldKeyPin");
                _telemetryEventId = TelemetryEventId.ViewWorldKeyPin;
                await LoadWorldKeyPinAsync().ConfigureAwait(false);
            }
            else if (navigationParameters.ContainsKey("requestNewWorldKeyPin"))
            {
                Title = Translator.Translate("RequestNewWorldKeyPIN");
                _telemetryEventId = TelemetryEventId.RequestWorldKeyPin;
                await RequestNewWorldKeyPinAsync().ConfigureAwait(false);
            }
        }

        private Task ExecuteCloseCommand()
        {
            return NavigationService.NavigateBackAsync();
        }

        private async Task RequestNewWorldKeyPinAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                var pinAssignment = await ManagerService.RequestNewWorldKeyPin(ManagerService.User.EmployeeId, ManagerService.User.HomeCenterId).ConfigureAwait(false);
                await SetWorldKeyPin(pinAssignment).ConfigureAwait(false);

                // Records the e-mail and contact allocation id of the new assignment; both are
                // null when the service returned none.
                TelemetryService.TrackActionEvent(
                           new RequestWorldKeyPinTelemetryAction(pinAssignment?.Email,
                               pinAssignment?.ContactAllocationId));
}
            catch (Exception ex)
            {
                // Failures are tracked; the finally block still clears busy so the screen does not
                // stay blocked.
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task LoadWorldKeyPinAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                var pinAssignment = await ManagerService.GetWorldKeyPin(ManagerService.User.EmployeeId, ManagerService.User.HomeCenterId).ConfigureAwait(false);
                await SetWorldKeyPin(pinAssignment).ConfigureAwait(false);
             }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private async Task SetWorldKeyPin(PinAssignmentDto pinAssignmentDto)
        {
            // A null conversion result leaves the PIN null rather than throwing.
            var worldKeyPin = PinAssignment.FromDto(pinAssignmentDto)?.WorldKeyPin;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() => WorldKeyPin = worldKeyPin);
        }
    }
}
