/*
 * Bundles the navigation, translation, dialog and API services into read-only properties set once
 * in the constructor, so they can be handed on as one dependency; the IApiService is exposed under
 * the name ManagerService.
 */
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class DescriptorServiceProvider : IDescriptorServiceProvider
    {
        public DescriptorServiceProvider(
            INavigationService navigationService,
            IApiService managerService,
            ITranslator translator,
            IDialogService dialogService)
        {
            NavigationService = navigationService;
            ManagerService = managerService;
            Translator = translator;
            DialogService = dialogService;
        }

        public INavigationService NavigationService { get; }
        public ITranslator Translator { get; }
        public IDialogService DialogService { get; }
        public IApiService ManagerService { get; }
    }
}
