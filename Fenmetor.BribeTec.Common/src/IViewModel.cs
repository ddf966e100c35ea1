/*
 * Members every view model exposes: title, navigation item, both telemetry ids and category, plus
 * disposal state through IDisposableExtended.
 */
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Common
{
    public interface IViewModel : IDisposableExtended
    {
        string Title { get; set; }

        NavigationItem NavigationItem { get; set; }

        TelemetryEventId TelemetryEventId { get; }
        TelemetryRootEventId TelemetryRootEventId { get; }

        CategoryType Category { get; }
    }
}
