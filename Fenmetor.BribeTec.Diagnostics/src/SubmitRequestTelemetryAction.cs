/*
 * Describes a service request submission with a fixed SubmitRequest action id, an Unknown root,
 * the Services area and shouldUseParentEventId false. Its three custom property keys match those
 * of the issue action, so the two differ only in how the action id is set.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SubmitRequestTelemetryAction : TelemetryAction
    {
        public SubmitRequestTelemetryAction(string serviceRequestTypeId, string serviceRequestTypeName, string serviceRequestSource) 
            : base(TelemetryActionId.SubmitRequest, 
                   TelemetryRootEventId.Unknown, 
                   TelemetryArea.Services, 
                   shouldUseParentEventId: false)
        {
            this.CustomProperties.Add("service_request_type_id", serviceRequestTypeId);
            this.CustomProperties.Add("service_request_type_name", serviceRequestTypeName);
            this.CustomProperties.Add("service_request_source", serviceRequestSource);
        }
    }
}
