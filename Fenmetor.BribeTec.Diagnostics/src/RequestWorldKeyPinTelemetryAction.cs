/*
 * Describes a Worldkey action built with only that action id. The email and the contact allocation
 * id are stored under the keys email and contactAllocationId.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class RequestWorldKeyPinTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public RequestWorldKeyPinTelemetryAction(string email, string contactAllocationId) :
            base(Common.TelemetryEvents.TelemetryActionId.Worldkey)
        {
            CustomProperties.Add("email", email);
            CustomProperties.Add("contactAllocationId", contactAllocationId);
        }
    }
}
