/*
 * Describes submitting an amendment to an upcoming renewal as a generic Submit action. The booking
 * and order keys are camel case, so any query must use bookingId and orderId exactly as written.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SubmitAmendUpcomingRenewalTelemetryAction : TelemetryAction
    {
        public SubmitAmendUpcomingRenewalTelemetryAction(string bookingId, string orderId, string price, string title) 
            : base(TelemetryActionId.Submit)
        {
            this.CustomProperties.Add("bookingId", bookingId);
            this.CustomProperties.Add("orderId", orderId);
            this.CustomProperties.Add("price", price);
            this.CustomProperties.Add("title", title);
        }
    }
}
