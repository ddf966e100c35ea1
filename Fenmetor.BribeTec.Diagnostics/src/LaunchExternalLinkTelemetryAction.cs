/*
 * Describes following an external link. It uses the base constructor that takes only the External
 * action id, and the link is its one custom property.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class LaunchExternalLinkTelemetryAction :
           Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public LaunchExternalLinkTelemetryAction(string link) :
            base(Common.TelemetryEvents.TelemetryActionId.External)
        {
            CustomProperties.Add("link", link);
        }
    }
}
