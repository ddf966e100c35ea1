/*
 * SQLite row for one mail address linked to an EmlMessage. Four string foreign keys let one table
 * hold From, To, Cc and Bcc addresses, each paired with its own many-to-one property.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class MailboxAddress
    {
        [AutoIncrement, PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// The key that holds a message id records which header this address belongs to.
        /// </summary>
        [ForeignKey(typeof(EmlMessage))]
        public string FromId { get; set; }

        [ForeignKey(typeof(EmlMessage))]
        public string ToId { get; set; }

        [ForeignKey(typeof(EmlMessage))]
        public string CcId { get; set; }

        [ForeignKey(typeof(EmlMessage))]
        public string BccId { get; set; }

        /// <summary>
        /// CascadeRead loads the linked message when this row is read with its children.
        /// </summary>
        [ManyToOne(nameof(FromId), CascadeOperations = CascadeOperation.CascadeRead)]
        public EmlMessage EmlMessageFrom { get; set; }

        [ManyToOne(nameof(ToId), CascadeOperations = CascadeOperation.CascadeRead)]
        public EmlMessage EmlMessageTo { get; set; }

        [ManyToOne(nameof(CcId), CascadeOperations = CascadeOperation.CascadeRead)]
        public EmlMessage EmlMessageCc { get; set; }

        [ManyToOne(nameof(BccId), CascadeOperations = CascadeOperation.CascadeRead)]
        public EmlMessage EmlMessageBcc { get; set; }
    }
}
