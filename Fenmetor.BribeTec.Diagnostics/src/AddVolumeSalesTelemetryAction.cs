/*
 * Describes submitting volume sales for one center. It is a Post action under the
 * VolumeSalesSubmitSales root event in the ClientPortal area.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class AddVolumeSalesTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public AddVolumeSalesTelemetryAction(string centerId, string[] serviceIds, string[] serviceNames) :
            base(Common.TelemetryEvents.TelemetryActionId.Post,
                Common.TelemetryEvents.TelemetryRootEventId.VolumeSalesSubmitSales,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            CustomProperties.Add("centerId", centerId);
            // Each array is joined with a comma and a space, so { "a", "b" } becomes "a, b" and an
            // empty array gives an empty string. string.Join throws ArgumentNullException on a
            // null array.
            CustomProperties.Add("serviceIds", string.Join(", ", serviceIds));
            CustomProperties.Add("serviceNames", string.Join(", ", serviceNames));
        }
    }
}
