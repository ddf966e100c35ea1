/*
 * Records a search from home under the SearchInHome root event. Unlike the other search actions,
 * it uses the TitanApi area and true as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SearchTextGeneralTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public SearchTextGeneralTelemetryAction(string searchText) :
            base(Common.TelemetryEvents.TelemetryActionId.Search,
                Common.TelemetryEvents.TelemetryRootEventId.SearchInHome,
                Common.TelemetryEvents.TelemetryArea.TitanApi, true)
        {
            // The text is kept under the same search_text key as in the other search actions.
            CustomProperties.Add("search_text", searchText);
        }
    }
}
