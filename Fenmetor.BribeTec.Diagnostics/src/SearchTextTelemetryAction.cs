/*
 * Records a search with no root event, in the ClientPortal area with false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SearchTextTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public SearchTextTelemetryAction(string searchText) :
            base(Common.TelemetryEvents.TelemetryActionId.Search,
                Common.TelemetryEvents.TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The text is kept under search_text, as in the other search actions.
            CustomProperties.Add("search_text", searchText);
        }
    }
}
