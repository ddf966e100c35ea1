/*
 * Describes a business lounge checkout. It is a CheckOut action with no root event, the
 * BusinessLounge event id, the ClientPortal area and true as the final flag.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class CheckoutBusinessLoungeTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public CheckoutBusinessLoungeTelemetryAction(string visitId, string membershipTypeId) :
            base(Common.TelemetryEvents.TelemetryActionId.CheckOut,
                TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryEventId.BusinessLounge,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, true)
        {
            // Checkout is keyed by visit id rather than the contact id used at check-in. The
            // membership type id appears in both events.
            CustomProperties.Add("visit_id", visitId);
            CustomProperties.Add("membership_type_id", membershipTypeId);
        }
    }
}
