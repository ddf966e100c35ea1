/*
 * Describes a center change as a telemetry action under the portfolio change root event and the
 * Services area, with shouldUseParentEventId false, and records the chosen center id.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SelectCenterTelemetryAction : TelemetryAction
    {
        public SelectCenterTelemetryAction(string centerId) : base(TelemetryActionId.SelectCenter, TelemetryRootEventId.PortfolioChangeCenter, TelemetryArea.Services, shouldUseParentEventId: false)
        {
            this.CustomProperties.Add("center_id", centerId);
        }
    }
}
