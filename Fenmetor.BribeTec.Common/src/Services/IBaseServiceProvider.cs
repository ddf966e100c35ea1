/*
 * Bundles navigation, the navigation store, API access, toast messages, translation, telemetry and
 * dialogs behind seven read-only properties, so they can be passed as one object.
 */
using Fenmetor.BribeTec.Client.Services;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IBaseServiceProvider
    {        
        INavigationService NavigationService { get; }
        INavigationStore NavigationStore { get; }
        IApiService ManagerService { get; }
        Helpers.IToastMessageHelper ToastMessageHelper { get; }
        ITranslator Translator { get; }
        Telemetry.ITelemetryService TelemetryService { get; }
        IDialogService DialogService { get; }
    }
}
