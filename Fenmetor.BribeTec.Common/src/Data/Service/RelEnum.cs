/*
 * Lists relation names, from Self (0) to GetDocumentType (5). The numbers follow declaration
 * order.
 */
namespace Fenmetor.BribeTec.Common.Data.Service
{
    public enum RelEnum
    {
        Self,	
        DescriberBy,	
        DeleteEfile,	
        EfileDownload,	
        EfilePublicDownload,	
        GetDocumentType
    }
}
