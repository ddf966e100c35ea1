/*
 * Opens the time and attendance screen when its menu item is selected and tags the flow with the
 * TimeAttendanceFlow telemetry root. Unlike the provider-based descriptors, it receives each
 * service separately and passes four of them to the base constructor.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal
{
    public class TimeAttendanceNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public TimeAttendanceNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService,
           ITelemetryService telemetryService)
           : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 401;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.TimeAttendanceFlow;

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Builds the same "navigationItem" parameter as the base generic helper but navigates
            // directly, so no account context is required and blocked accounts are not checked.
            var navigationParameters = new NavigationParameters
            {
                { "navigationItem", navigationItem }
            };

            await _navigationService.NavigateAsync<TimeAttendanceNavigationItemViewModel>(navigationParameters).ConfigureAwait(false);
        }
    }
}
