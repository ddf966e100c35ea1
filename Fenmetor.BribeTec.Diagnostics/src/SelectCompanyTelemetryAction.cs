/*
 * Describes a company change as a telemetry action with the same shape as the center selection. It
 * pairs the SelectCompany action with the customer change root event, the Services area and
 * shouldUseParentEventId false, and records the company id.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SelectCompanyTelemetryAction : TelemetryAction
    {
        public SelectCompanyTelemetryAction(string companyId) 
            : base(TelemetryActionId.SelectCompany, 
                   TelemetryRootEventId.CustomerChangeCompany, 
                   TelemetryArea.Services,
                   shouldUseParentEventId: false)
        {
            this.CustomProperties.Add("company_id", companyId);
        }
    }
}
