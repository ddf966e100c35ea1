/*
 * SQLite row with an auto-incremented id and three string foreign keys, each paired with a
 * one-to-one link to an EmployeeDayStatus, an AbsenceRequest or an EmployeePosition.
 */
namespace Fenmetor.BribeTec.Common.Data
{
    using SQLite;
    using SQLiteNetExtensions.Attributes;

    public class OfflineSynchronization
    {
        [AutoIncrement, PrimaryKey]
        public int Id { get; set; }

        /// <summary>
        /// Each key pairs with the one-to-one property just below it, matched by the entity type
        /// named in its attribute.
        /// </summary>
        [ForeignKey(typeof(EmployeeDayStatus))]
        public string TeamStatusSync { get; set; }

        [OneToOne]
        public EmployeeDayStatus EmployeeDayStatus { get; set; }

        [ForeignKey(typeof(AbsenceRequest))]
        public string BookTimeOffSync { get; set; }

        [OneToOne]
        public AbsenceRequest AbsenceRequest { get; set; }

        [ForeignKey(typeof(EmployeePosition))]
        public string TrackingSync { get; set; }

        [OneToOne]
        public EmployeePosition EmployeePosition { get; set; }
    }
}
