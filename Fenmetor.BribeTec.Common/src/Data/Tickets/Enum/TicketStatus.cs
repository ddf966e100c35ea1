/*
 * String-valued ticket status with named instances for known states and numeric codes, compared by
 * value ignoring case. The operators, Equals and GetHashCode all lowercase Value first, so new
 * TicketStatus("OPEN") equals TicketStatus.Open and hashes the same, which keeps dictionaries and
 * sets consistent with ==. GetStatusFromString in TicketExtensions builds these from raw source
 * values.
 */
namespace Fenmetor.BribeTec.Common.Data.Tickets.Enum
{
    public class TicketStatus
    {
        public string Value { get; }
        public TicketStatus(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Each property returns a fresh instance on every access, so two reads of the same
        /// property are never the same reference.
        /// </summary>
        public static TicketStatus Open => new TicketStatus("Open");
        public static TicketStatus Closed => new TicketStatus("Closed");
        public static TicketStatus ClosedByCentre => new TicketStatus("Closed By Centre");
        public static TicketStatus Cancelled => new TicketStatus("Cancelled");
        public static TicketStatus Resolved => new TicketStatus("Resolved");
        public static TicketStatus InProgressWithCentre => new TicketStatus("In Progress (with Centre)");
        public static TicketStatus InProgress => new TicketStatus("In Progress");
        public static TicketStatus OnHold => new TicketStatus("On Hold");
        public static TicketStatus AdditionalInfoRequired => new TicketStatus("Additional info required");
        public static TicketStatus ResolvedPleaseConfirm => new TicketStatus("Resolved, please confirm");
        public static TicketStatus YourResponseRequired => new TicketStatus("Your response required");
        public static TicketStatus Id9000 => new TicketStatus("9000");
        public static TicketStatus Id5000 => new TicketStatus("5000");
        public static TicketStatus Id4000 => new TicketStatus("4000");
        public static TicketStatus Id8000 => new TicketStatus("8000");
        public static TicketStatus Id6000 => new TicketStatus("6000");
        public static TicketStatus Id7000 => new TicketStatus("7000");
        public static TicketStatus Id3000 => new TicketStatus("3000");
        public static TicketStatus Id2000 => new TicketStatus("2000");
        public static TicketStatus Id1000 => new TicketStatus("1000");
        public static TicketStatus UpdatedByCentre => new TicketStatus("Updated by Centre");
        public static TicketStatus Merged => new TicketStatus("Merged");
        public static TicketStatus InProgressUpdateCase => new TicketStatus("In progress - Update case");     // Statuses listed as string to avoid potential future conflicts with enums and new statuses

        /// <summary>
        /// Null-tolerant: two null statuses, or a null status against one whose Value is null,
        /// count as equal because both sides lift to null.
        /// </summary>
        public static bool operator == (TicketStatus firstStatus, TicketStatus secondStatus)
        {
            return firstStatus?.Value?.ToLower() == secondStatus?.Value?.ToLower();
        }

        public static bool operator != (TicketStatus firstStatus, TicketStatus secondStatus)
        {
            return firstStatus?.Value?.ToLower() != secondStatus?.Value?.ToLower();
        }

        /// <summary>
        /// A status with a null Value equals only a null argument; against another null-valued
        /// status it returns false, unlike ==.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is TicketStatus && Value != null)
                return Value.ToLower() == ((TicketStatus)obj).Value?.ToLower();
            else if (obj == null && Value == null)
                return true;

            return false;
        }

        /// <summary>
        /// Lowercases before hashing so values that Equals treats as equal, such as "Closed" and
        /// "closed", get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (Value == null)
                return 0;

            return Value.ToLower().GetHashCode();
        }

        public override string ToString()
        {
            return Value?.ToString();
        }
    }
}
