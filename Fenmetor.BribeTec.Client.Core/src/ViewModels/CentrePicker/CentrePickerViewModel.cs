/*
 * Concrete centre picker that sets the page title and supplies ContinueCommand, enabled only with
 * a selection while not busy. On continue, if the chosen centre differs from the current one, it
 * saves it with its ops centres and loads its currency and decimal precision. It then stores the
 * centre as the navigation context and broadcasts a change message. Finally it clears the
 * selection and navigates back, passing a flag telling the previous page whether to reload.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.CentrePicker
{
    public class CentrePickerViewModel : CentrePickerBaseViewModel
    {
        public CentrePickerViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IGeolocator geolocator,
            IToastMessageHelper toastMessageHelper,
            IConfiguration configuration,
            ISettingsService settingsService,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IPermissionsService permissionsService)
            : base(navigationService, navigationStore, managerService, geolocator, toastMessageHelper, configuration, settingsService, translator, telemetryService, dialogService, permissionsService)
        {
            Title = Translator.Translate("LblSelectCentre");
            // The base SelectedCentre setter re-evaluates this CanExecute on each selection
            // change.
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, () => SelectedCentre != null && !IsBusy);
        }

        private async Task ExecuteContinueCommand()
        {
            // Stays false when the same centre is chosen again, since that path skips all saving.
            bool shouldReloadSection = false;

            // Compared by LocationNumber; with no current centre (null) the choice always counts
            // as a change.
            if (SelectedCentre.LocationNumber != SelectedCentreLocation?.LocationNumber)
            {
                await SetIsBusy(true).ConfigureAwait(false);
                try
                {
                await ManagerService.SaveCentreWithOpsCentres(SelectedCentre).ConfigureAwait(true);
                if (SelectedCentre.CurrencyId != null)
                {
                    SelectedCentre.Currency = await ManagerService.GetCurrencyById(SelectedCentre.CurrencyId).ConfigureAwait(true);
                    CurrencyDecimalPrecision priceFormatingLocation = await ManagerService.GetDecimalPrecisionById(SelectedCentre.CurrencyId).ConfigureAwait(false);
                    // A missing or unparseable precision leaves priceFormating at 0, as TryParse
                    // sets it on failure.
                    int.TryParse(priceFormatingLocation?.DecimalPrecision, out int priceFormating);
                    SelectedCentre.PriceFormating = priceFormating;
                }

                // A reload is asked for only when HasSaltoLock differs between the old and new
                // centre.
                shouldReloadSection = SelectedCentreLocation?.HasSaltoLock != SelectedCentre.HasSaltoLock;
                }
                finally
                {
                    // Busy is cleared even if saving or fetching throws; the exception then
                    // propagates and skips the context save and navigation.
                    await SetIsBusy(false).ConfigureAwait(false);
                }
                await NavigationService.SaveViewContext(SelectedCentre, ContextType.Centre).ConfigureAwait(true);
                MessagingCenter.Send(new SelectedCenterChangedEvent(), "SelectedCenterChangedEvent");
            }

            // Clears the field without deselecting the item or raising notifications before
            // leaving the page.
            SetSelectedCentrePrivatly(null);
            var navParams = new NavigationParameters{ { "shouldReloadSection", shouldReloadSection } };
            await NavigationService.NavigateBackAsync(navParams, true).ConfigureAwait(false);
        }
    }
}
