/*
 * Describes a business lounge check-in. It is a CheckIn action with no root event, the
 * BusinessLounge event id, the ClientPortal area and true as the final flag.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class CheckinBusinessLoungeTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public CheckinBusinessLoungeTelemetryAction(string contactId, string membershipTypeId) :
            base(Common.TelemetryEvents.TelemetryActionId.CheckIn,
                TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryEventId.BusinessLounge,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, true)
        {
            // The contact id and the membership type id identify the visitor. The matching
            // checkout action records a visit id in place of the contact id.
            CustomProperties.Add("contact_id", contactId);
            CustomProperties.Add("membership_type_id", membershipTypeId);
        }
    }
}
