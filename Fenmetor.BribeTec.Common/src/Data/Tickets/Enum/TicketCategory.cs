/*
 * String-valued ticket category identifier with named instances for known codes, compared by value
 * instead of by reference. The == and != operators compare lowercased values and treat a null
 * reference and a null Value alike, while Equals compares exactly. GetCategoryFromString in
 * TicketExtensions builds these from raw subcategory strings.
 */
namespace Fenmetor.BribeTec.Common.Data.Tickets.Enum
{
    public class TicketCategory
    {
        public string Value { get; }

        public TicketCategory(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Each access builds a new instance, so compare categories with == or Equals, never by
        /// reference.
        /// </summary>
        public static TicketCategory ProblemsAffectingMe => new TicketCategory("929699"); // Problems affecting me
        public static TicketCategory RequestsForMe => new TicketCategory("929700"); // Requests for me
        public static TicketCategory MyIncidents => new TicketCategory("474057"); // My Incidents
        public static TicketCategory MyServiceRequests => new TicketCategory("474058"); // My Service Requests
        public static TicketCategory ProblemsAffectingTheEntireCentre => new TicketCategory("929695");   // Problem Affecting the Entire Centre
        public static TicketCategory RequestsForTheEntireCentre => new TicketCategory("929696");   // Requests for the Entire Centre


        public static bool operator == (TicketCategory firstCategory, TicketCategory secondCategory)
        {
            return firstCategory?.Value?.ToLower() == secondCategory?.Value?.ToLower();
        }

        public static bool operator != (TicketCategory firstCategory, TicketCategory secondCategory)
        {
            return firstCategory?.Value?.ToLower() != secondCategory?.Value?.ToLower();
        }

        /// <summary>
        /// Case-sensitive, unlike ==; when Value is null it returns true only for a null argument,
        /// so two categories with null values are unequal here although == calls them equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is TicketCategory && Value != null)
                return Value.Equals(((TicketCategory)obj).Value);
            else if (obj == null && Value == null)
                return true;

            return false;
        }

        public override int GetHashCode()
        {
            if (Value == null)
                return 0;

            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value?.ToString();
        }
    }
}
