/*
 * Descriptor that supplies only an Id and a telemetry root event. It does not override
 * NavigateOnItemSelected, so selecting it runs whatever BaseNavigationItemDescriptor provides.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.NavigationItemMenuDescriptors
{
    public class LogTaskCenterNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public LogTaskCenterNavigationItemDescriptor(INavigationService navigationService, IApiService managerService,
            ITranslator translator, IDialogService dialogService) :
            base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// Id 9 is distinct from the 107-based values of the other descriptors in this folder,
        /// while the telemetry root event is the same LogTypeCompany.
        /// </summary>
        public override int Id => 9;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.LogTypeCompany;
    }
}
