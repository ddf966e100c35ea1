/*
 * Describes adding a company through the client portal. It is an UpdateCrm action under the
 * AddCompany root event, with false as the final flag.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class AddCompanyTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public AddCompanyTelemetryAction(string accountId, string name) :
            base(Common.TelemetryEvents.TelemetryActionId.UpdateCrm,
                Common.TelemetryEvents.TelemetryRootEventId.AddCompany,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The account id and the company name are the two custom properties.
            CustomProperties.Add("account_id", accountId);
            CustomProperties.Add("name", name);
        }
    }
}
