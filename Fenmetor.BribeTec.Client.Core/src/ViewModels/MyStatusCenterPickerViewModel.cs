/*
 * Lets the user choose a centre for the status flow and hands the choice back to
 * MyStatusViewModel. On arrival, a centre passed under "selectedCenter" becomes the current
 * selection once the base class has handled navigation. The continue command then navigates back
 * with SelectedCentre under the same key. SelectedCentre, IsBusy and the rest of the picker
 * behaviour come from CentrePickerBaseViewModel.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Data;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.CentrePicker;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class MyStatusCenterPickerViewModel : CentrePickerBaseViewModel
    {
        public MyStatusCenterPickerViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IDialogService dialogService,
            IGeolocator geolocator,
            IToastMessageHelper toastMessageHelper,
            IConfiguration configuration,
            ISettingsService settingsService,
            ITranslator translator,
            ITelemetryService telemetryService,
            IPermissionsService permissionsService)
            : base(
                  navigationService,
                  navigationStore,
                  managerService,
                  geolocator,
                  toastMessageHelper,
                  configuration,
                  settingsService,
                  translator,
                  telemetryService,
                  dialogService,
                  permissionsService)
        {
            Title = Translator.Translate("LblSelectCentre");
            Category = CategoryType.Standard;
            // The predicate keeps continue unavailable until a centre is selected and while the
            // view model is busy, so the command is not offered without a centre.
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, () => SelectedCentre != null && !IsBusy);
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.CentrePicker;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.StatusNavigation;

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            // The base handler is awaited first, so a centre supplied by the caller is applied
            // last. A missing key leaves the selection as it was.
            if (navigationParameters.TryGetValue("selectedCenter", out Location selectedCenter))
            {
                SelectedCentre = selectedCenter;
            }
        }

        private async Task ExecuteContinueCommand()
        {
            // The centre goes back under the same "selectedCenter" key that this page accepts on
            // arrival.
            var navigationParameters = new NavigationParameters
            {
                { "selectedCenter", SelectedCentre }
            };

            await NavigationService.NavigateBackToAsync<MyStatusViewModel>(navigationParameters, true).ConfigureAwait(false);
        }
    }
}
