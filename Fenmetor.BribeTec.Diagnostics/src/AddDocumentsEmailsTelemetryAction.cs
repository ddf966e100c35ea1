/*
 * Describes posting a document or email in the client portal. It is a Post action with no root
 * event and false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class AddDocumentsEmailsTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public AddDocumentsEmailsTelemetryAction(string documentName, string documentType) :
            base(Common.TelemetryEvents.TelemetryActionId.Post,
                Common.TelemetryEvents.TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The name and type come in as plain strings and are stored unchanged.
            CustomProperties.Add("document_name", documentName);
            CustomProperties.Add("document_type", documentType);
        }
    }
}
