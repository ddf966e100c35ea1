/*
 * Describes editing company details. It is an UpdateCrm action under the
 * AddEditBusinessInformation root event in the ClientPortal area, with false as the final flag.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class EditCompanyTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public EditCompanyTelemetryAction(string accountId, string name) :
            base(Common.TelemetryEvents.TelemetryActionId.UpdateCrm,
                Common.TelemetryEvents.TelemetryRootEventId.AddEditBusinessInformation,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The keys, account_id and name, match those of the add company action.
            CustomProperties.Add("account_id", accountId);
            CustomProperties.Add("name", name);
        }
    }
}
