/*
 * Describes a service request submission whose action id comes from the caller, with an Unknown
 * root, the Services area and shouldUseParentEventId false. It records the same three keys as the
 * request action, which fixes its own id to SubmitRequest instead, so any TelemetryActionId passed
 * here is used as given.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SubmitIssueTelemetryAction : TelemetryAction
    {
        public SubmitIssueTelemetryAction(string serviceRequestTypeId, 
                                          string serviceRequestTypeName,
                                          string serviceRequestSource, 
                                          TelemetryActionId telemetryActionId) 
            : base(telemetryActionId, TelemetryRootEventId.Unknown, TelemetryArea.Services, shouldUseParentEventId: false)
        {
            this.CustomProperties.Add("service_request_type_id", serviceRequestTypeId);
            this.CustomProperties.Add("service_request_type_name", serviceRequestTypeName);
            this.CustomProperties.Add("service_request_source", serviceRequestSource);
        }
    }
}
