/*
 * Describes a day status submission as a generic Submit action. It records the status id and its
 * text as custom properties.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SubmitMyStatusTelemetryAction : TelemetryAction
    {
        public SubmitMyStatusTelemetryAction(string dayStatusId, string dayStatus) 
            : base(TelemetryActionId.Submit)
        {
            this.CustomProperties.Add("day_status_id", dayStatusId);
            this.CustomProperties.Add("day_status", dayStatus);
        }
    }
}
