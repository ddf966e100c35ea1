/*
 * Describes opening an external url. It is an ExternalUrlELockInfo action under the OpenIntent
 * root event in the ClientPortal area, with false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class LaunchELockInfoTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public LaunchELockInfoTelemetryAction(string url) :
            base(Common.TelemetryEvents.TelemetryActionId.ExternalUrlELockInfo,
                Common.TelemetryEvents.TelemetryRootEventId.OpenIntent,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The opened url is stored as given.
            CustomProperties.Add("url", url);
        }
    }
}
