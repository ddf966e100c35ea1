/*
 * Records a search within companies. It is a Search action under the SearchInMyCompanies root
 * event in the ClientPortal area, with false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SearchTextCompanyTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public SearchTextCompanyTelemetryAction(string searchText) :
            base(Common.TelemetryEvents.TelemetryActionId.Search,
                Common.TelemetryEvents.TelemetryRootEventId.SearchInMyCompanies,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The entered text is kept under search_text.
            CustomProperties.Add("search_text", searchText);
        }
    }
}
