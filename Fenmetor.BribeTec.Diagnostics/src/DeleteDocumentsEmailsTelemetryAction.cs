/*
 * Describes deleting a document or email in the client portal. It is a Delete action with no root
 * event and false as the final flag.
 */
namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class DeleteDocumentsEmailsTelemetryAction :
            Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryAction
    {
        public DeleteDocumentsEmailsTelemetryAction(string documentId, string documentType, string fileName) :
            base(Common.TelemetryEvents.TelemetryActionId.Delete,
                Common.TelemetryEvents.TelemetryRootEventId.NoneRootEvent,
                Common.TelemetryEvents.TelemetryArea.ClientPortal, false)
        {
            // The add action records a name and a type, but deletion records the document id, the
            // type and the file name.
            CustomProperties.Add("document_id", documentId);
            CustomProperties.Add("document_type", documentType);
            CustomProperties.Add("file_name", fileName);
        }
    }
}
