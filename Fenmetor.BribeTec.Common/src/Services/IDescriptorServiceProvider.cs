/*
 * Groups the navigation, translation, dialog and API services behind four read-only properties.
 */
namespace Fenmetor.BribeTec.Common.Services
{
    public interface IDescriptorServiceProvider
    {
        INavigationService NavigationService { get; }
        ITranslator Translator { get; }
        IDialogService DialogService { get; }
        IApiService ManagerService { get; }
    }
}
