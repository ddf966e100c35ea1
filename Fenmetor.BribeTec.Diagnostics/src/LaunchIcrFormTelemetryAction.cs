/*
 * Describes opening an external url. It is an ExternalUrlIcrSurvey action under the OpenIntent
 * root event in the ClientPortal area, with false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class LaunchIcrFormTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public LaunchIcrFormTelemetryAction(string url) :
            base(Common.TelemetryEvents.TelemetryActionId.ExternalUrlIcrSurvey,
                Common.TelemetryEvents.TelemetryRootEventId.OpenIntent,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The url is the only custom property.
            CustomProperties.Add("url", url);
        }
    }
}
