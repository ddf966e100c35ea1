/*
 * Describes a RequestPricingAmendAgreement action for one booking. It uses the base constructor
 * that takes only the action id and stores the booking id as its single custom property.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class RequestPricingAmendAgreementTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public RequestPricingAmendAgreementTelemetryAction(string bookingId) :
            base(Common.TelemetryEvents.TelemetryActionId.RequestPricingAmendAgreement)
        {
            CustomProperties.Add("booking_id", bookingId);
        }
    }
}
