/*
 * Looks up local, download and temporary file paths, shows a document by MIME type, and writes a
 * MimeKit attachment into a DocumentAttachment.
 */
using MimeKit;
using Fenmetor.BribeTec.Common.Data;

namespace Fenmetor.BribeTec.Common
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);

        string GetDownloadFilePath(string fileName);

        string GetTemporaryFilePath(string fileName);

        void ShowDocumentFile(string filePath, string mimeType);

        void WriteFileStream(MimeEntity attachment, DocumentAttachment emlDocumentAttachment);
    }
}
