using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal
{
    /// <summary>
    /// Has no NavigateOnItemSelected override, so selecting it runs the base class behaviour
    /// unchanged.
    /// </summary>
    public class MyActivityNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public MyActivityNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService)
            : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// 40202 fills the gap between my status (40201) and team status (40203).
        /// </summary>
        public override int Id => 40202;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.None;
    }
}
