/*
 * Bundles seven services, received through the constructor, into read-only properties so a
 * consumer can take them as one dependency instead of seven. The values are set once and never
 * replaced. Nothing is checked, so a null argument is exposed as a null property.
 */
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class BaseServiceProvider : IBaseServiceProvider
    {
        public BaseServiceProvider(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService)
        {
            NavigationService = navigationService;
            NavigationStore = navigationStore;
            ManagerService = managerService;
            ToastMessageHelper = toastMessageHelper;
            Translator = translator;
            TelemetryService = telemetryService;
            DialogService = dialogService;
        }

        public INavigationService NavigationService { get; }
        public INavigationStore NavigationStore { get; }
        /// <summary>
        /// Holds the IApiService passed in as managerService; the property name differs from the
        /// interface it exposes.
        /// </summary>
        public IApiService ManagerService { get; }
        public IToastMessageHelper ToastMessageHelper { get; }

        public ITranslator Translator { get; }
        public ITelemetryService TelemetryService { get; }
        public IDialogService DialogService { get; }
    }
}
