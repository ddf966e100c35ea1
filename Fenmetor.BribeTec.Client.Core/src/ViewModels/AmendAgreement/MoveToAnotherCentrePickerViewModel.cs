/*
 * Lets the user choose the centre that an agreement should move to, then hands that choice to the
 * detail page. While being navigated to, it loads the cached customer context, keeps the incoming
 * parameters along with their agreement and contact, and removes the current centre from the list.
 * Continuing adds the chosen centre to those same parameters and opens
 * MoveToAnotherCentreDetailViewModel. If the context has no selected account on arrival, the user
 * is sent back to NavigationItemViewModel.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.CentrePicker;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class MoveToAnotherCentrePickerViewModel : CentrePickerBaseViewModel
    {
        /// <summary>
        /// Holds the parameters received on the first navigation; they are reused when navigating
        /// to the detail page, so the agreement and contact travel along with the new centre.
        /// </summary>
        private INavigationParameters _navigationParameters;

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.AmendAgreementMoveToAnotherCentrePickerView;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.AmendAgreementFlow;

        #region public properties
        public Contact Contact
        {
            get { return _contact; }
            set { SetProperty(ref _contact, value); }
        }

        public Agreement Agreement
        {
            get { return _agreement; }
            set { SetProperty(ref _agreement, value); }
        }
        #endregion

        #region private properties
        private Agreement _agreement;
        private Contact _contact;
        #endregion


        public MoveToAnotherCentrePickerViewModel(INavigationService navigationService, INavigationStore navigationStore, IApiService managerService, IDialogService dialogService, IGeolocator geolocator, IToastMessageHelper toastMessageHelper, IConfiguration configuration, ISettingsService settingsService, ITranslator translator, ITelemetryService telemetryService, IPermissionsService permissionsService)
            : base(navigationService, navigationStore, managerService, geolocator, toastMessageHelper, configuration, settingsService, translator, telemetryService, dialogService, permissionsService)
        {
            Title = Translator.Translate("LblSelectCentre");
            Category = CategoryType.AtMyCentre;
            // Continue is enabled only while a centre is selected and the page is not busy.
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, () => SelectedCentre != null && !IsBusy);
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);

            try
            {
                Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

                // A refresh reloads the context but keeps the earlier parameters and skips the
                // list filtering.
                if (navigationParameters.NavigationMode == NavigationMode.Refresh)
                {
                    return;
                }

                _navigationParameters = navigationParameters;

                if (navigationParameters.TryGetValue("agreement", out Agreement agreement))
                {
                    Agreement = agreement;
                }

                if (navigationParameters.TryGetValue("contact", out Contact contact))
                {
                    Contact = contact;
                }

                RemoveCurrentCentreFromList();
            }
            catch (Exception ex)
            {
                // Errors here are only tracked; no message is shown to the user.
                await TelemetryService.TrackError(ex);
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Runs after OnNavigatingToAsync has loaded the context; a null or empty account id
            // sends the user back.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateBackToAsync<NavigationItemViewModel>().ConfigureAwait(false);
            }
        }

        private void RemoveCurrentCentreFromList()
        {
            if (GroupedAndFilteredCentres != null)
            {
                // If more than one centre shares the current location number, SingleOrDefault
                // throws, and OnNavigatingToAsync catches that exception.
                GroupedAndFilteredCentres.Remove(GroupedAndFilteredCentres.SingleOrDefault(c => c.LocationNumber == Context?.LocationNumber));
            }
        }

        private async Task ExecuteContinueCommand()
        {
            // Repeats the CanExecute check for the case where the command is executed directly.
            if (SelectedCentre == null)
            {
                return;
            }

            await NavigateToDetailPage().ConfigureAwait(false);
        }

        private async Task NavigateToDetailPage()
        {
            // Compares the selected centre's Id with the context's location number; when they
            // match, an error is shown and the user stays on this page.
            if (SelectedCentre.Id == Context.LocationNumber)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ChooseDifferentCentreMessage"), Translator.Translate("Ok"))
                    .ConfigureAwait(false);
            }
            else
            {
                // Creates an empty parameter set when none was kept, for example when navigation
                // arrived in refresh mode first.
                _navigationParameters = _navigationParameters ?? new NavigationParameters();
                // The detail page reads this key in its OnNavigatedToAsync.
                _navigationParameters.Update("newCenterToMove", SelectedCentre);
                await NavigationService.NavigateAsync<MoveToAnotherCentreDetailViewModel>(_navigationParameters).ConfigureAwait(false);
            }
        }
    }
}
