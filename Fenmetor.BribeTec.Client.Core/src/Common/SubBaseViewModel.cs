/*
 * Lets derived view models take one service provider instead of seven separate services and
 * unpacks it into the base constructor. A null provider throws before the base constructor runs.
 */
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.Common
{
    public abstract class SubBaseViewModel : BaseViewModel
    {
        protected SubBaseViewModel(IBaseServiceProvider baseServiceProvider)
            : base(
                  baseServiceProvider.NavigationService,
                  baseServiceProvider.NavigationStore,
                  baseServiceProvider.ManagerService,
                  baseServiceProvider.ToastMessageHelper,
                  baseServiceProvider.Translator,
                  baseServiceProvider.TelemetryService,
                  baseServiceProvider.DialogService)
        {
        }
    }
}
