using Fenmetor.BribeTec.Common.Data.Service;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// A document to upload as an efile: the remote store sends the description, category, account
    /// and location as one part and EFileDoc.SingleFile as the attachment.
    /// </summary>
    public class EFileDocument
    {
        public string Description { get; set; }

        /// <summary>
        /// Sent as its number, the efile categoryId.
        /// </summary>
        public DocumentTypeEnum DocumentType { get; set; }

        /// <summary>
        /// The account id, sent as accountId.
        /// </summary>
        public string CompanyId { get; set; }

        /// <summary>
        /// The centre's location number, sent as locationNumber.
        /// </summary>
        public string CenterId { get; set; }

        public FileValue EFileDoc { get; set; }
    }
}
