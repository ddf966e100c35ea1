/*
 * Records a search within centers. It is a Search action under the SearchInCenters root event in
 * the ClientPortal area, with false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SearchTextCenterTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public SearchTextCenterTelemetryAction(string searchText) :
            base(Common.TelemetryEvents.TelemetryActionId.Search,
                Common.TelemetryEvents.TelemetryRootEventId.SearchInCenters,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The entered text is kept under search_text.
            CustomProperties.Add("search_text", searchText);
        }
    }
}
