namespace Fenmetor.BribeTec.Common.Data
{
    /// <summary>
    /// An attachment of a stored e-mail document, listed by file name and description and cached
    /// as an SQLite table.
    /// </summary>
    public class DocumentAttachment
    {
        public string FileName { get; set; }

        public string Description { get; set; }
    }
}
