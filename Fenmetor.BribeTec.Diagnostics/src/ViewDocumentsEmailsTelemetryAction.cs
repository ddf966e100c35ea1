/*
 * Describes viewing a document as a ViewDocument action with an Unknown root in the Services area.
 * It records the document id, file name, company id and document type.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class ViewDocumentsEmailsTelemetryAction : TelemetryAction
    {
        public ViewDocumentsEmailsTelemetryAction(string documentId, string fileName, string companyId, string documentType) 
            : base(TelemetryActionId.ViewDocument, TelemetryRootEventId.Unknown, TelemetryArea.Services, false)
        {
            this.CustomProperties.Add("document_id", documentId);
            this.CustomProperties.Add("file_name", fileName);
            this.CustomProperties.Add("company_id", companyId);
            this.CustomProperties.Add("document_type", documentType);
        }
    }
}
