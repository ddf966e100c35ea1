/*
 * Members a dialog view model provides: title, navigation parameter, telemetry id, filters and a
 * full-screen flag.
 */
using System.Collections.Generic;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Common
{
    public interface IDialogViewModel
    {
        string Title { get; set; }
        string NavigationParameter { get; set; }
        TelemetryEventId TelemetryEventId { get; }
        IEnumerable<Filter> GetFilters();
        bool IsFullScreenDialog { get; set; }
    }
}
