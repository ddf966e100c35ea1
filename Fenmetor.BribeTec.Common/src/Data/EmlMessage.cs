using SQLite;

namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// A downloaded e-mail (.eml) message, cached as an SQLite table. Its string key is what the
    /// from, to, cc and bcc keys of MailboxAddress refer to.
    /// </summary>
    public class EmlMessage
    {
        [PrimaryKey]
        public string Id { get; set; }
    }
}
