/*
 * Describes an expense inquiry submission as a generic Submit action. It records the service
 * request type name and source, plus a separate type value, as custom properties.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SubmitExpenseInquiryTelemetryAction : TelemetryAction
    {
        public SubmitExpenseInquiryTelemetryAction(string serviceRequestTypeName, string type, string serviceRequestTypeSource) 
            : base(TelemetryActionId.Submit)
        {
            this.CustomProperties.Add("service_request_type_name", serviceRequestTypeName);
            this.CustomProperties.Add("type", type);
            this.CustomProperties.Add("service_request_type_source", serviceRequestTypeSource);
        }
    }
}
