/*
 * Records a previous invoice search. It is a Search action under the PreviousInvoiceSearch root
 * event, the same root event the credit action uses, with false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SearchTextPreviousInvoiceTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public SearchTextPreviousInvoiceTelemetryAction(string searchText) :
            base(Common.TelemetryEvents.TelemetryActionId.Search,
                Common.TelemetryEvents.TelemetryRootEventId.PreviousInvoiceSearch,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The entered text is kept under search_text.
            CustomProperties.Add("search_text", searchText);
        }
    }
}
