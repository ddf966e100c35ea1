/*
 * Builds a telemetry action for a move to another centre: fixed ids go to the base constructor,
 * then the booking and title are attached as custom properties.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SubmitMoveToOtherCentreTelemetryAction : TelemetryAction
    {
        /// <summary>
        /// A root event under AmendMyProduct with the MoveToOtherCentre event id.
        /// </summary>
        public SubmitMoveToOtherCentreTelemetryAction(string bookingId, string title) : 
            base(TelemetryActionId.Submit, 
                 TelemetryRootEventId.AmendMyProduct, 
                 TelemetryEventId.MoveToOtherCentre, 
                 TelemetryArea.Services, 
                 shouldUseParentEventId: true)
        {
            // Same "bookingId" key as the other AmendMyProduct submit events, so they can be
            // joined on it.
            this.CustomProperties.Add("bookingId", bookingId);
            // The "title" key also appears in the change-of-product event.
            this.CustomProperties.Add("title", title);
        }
    }
}
