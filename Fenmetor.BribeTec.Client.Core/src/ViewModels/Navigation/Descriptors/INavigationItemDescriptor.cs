/*
 * Describes a navigation entry: its id, its telemetry root event, whether it is authorized, and
 * two asynchronous actions to run on selection, one of which receives the selected item.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors
{
    public interface INavigationItemDescriptor
    {
        int Id { get; }

        TelemetryRootEventId TelemetryRootEventId { get; }

        bool IsAuthorized { get; }

        Task NavigateOnItemSelected(NavigationItem navigationItem);

        Task ReplaceDetailPageOnItemSelected();
    }
}
