/*
 * Describes loading issue details. It uses only the Ui action id and records the ticket id, its
 * url and the ticket source as custom properties.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class LoadIssueDetailsTelemetryAction :
             Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public LoadIssueDetailsTelemetryAction(string ticketId, string url, string ticketSource) :
            base(Common.TelemetryEvents.TelemetryActionId.Ui)
        {
            CustomProperties.Add("ticket_id", ticketId);
            CustomProperties.Add("url", url);
            CustomProperties.Add("ticket_source", ticketSource);
        }
    }
}
