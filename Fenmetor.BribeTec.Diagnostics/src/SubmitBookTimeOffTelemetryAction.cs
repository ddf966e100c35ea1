/*
 * Describes a time off booking submission as a generic Submit action. It records the status, the
 * reason type and the reason id as custom properties.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SubmitBookTimeOffTelemetryAction : TelemetryAction
    {
        public SubmitBookTimeOffTelemetryAction(string status, string reasonType, string reasonId) : 
            base(TelemetryActionId.Submit)
        {
            this.CustomProperties.Add("status", status);
            this.CustomProperties.Add("reason_type", reasonType);
            this.CustomProperties.Add("reason_id", reasonId);
        }
    }
}
