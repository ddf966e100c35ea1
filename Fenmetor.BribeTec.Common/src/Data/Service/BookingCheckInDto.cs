using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// Check-in payload with no JSON attributes, so it serialises under its C# property names.
    /// </summary>
    public class BookingCheckinDto
    {
        public BookingCheckinDto()
        {
            // Starts empty so callers can add extensions without a null check; ExtendedData and
            // ExternalReferenceIds stay null until they are set.
            TelephoneExtensions = new Collection<string>();
        }

        /// <summary>
        /// Check-In date.
        /// </summary>
        public DateTime CheckInDate { get; set; }

        /// <summary>
        /// Check-In time.
        /// </summary>
        public DateTime CheckinTime { get; set; }

        /// <summary>
        /// Location Number.
        /// </summary>
        public int LocationNumber { get; set; }

        /// <summary>
        /// Number of visitors.
        /// </summary>
        public int NumberOfVisitors { get; set; }

        /// <summary>
        /// Has Variable Price.
        /// </summary>
        public bool HasVariablePrice { get; set; }

        /// <summary>
        /// Variable Price.
        /// </summary>
        public decimal VariablePrice { get; set; }

        /// <summary>
        /// Account ID.
        /// </summary>
        public string AccountId { get; set; }

        /// <summary>
        /// Contact ID.
        /// </summary>
        public string ContactId { get; set; }

        /// <summary>
        /// Actual Delegates.
        /// </summary>
        public int ActualDelegates { get; set; }

        /// <summary>
        /// Note to Location.
        /// </summary>
        public string NoteToLocation { get; set; }

        /// <summary>
        /// Note to Client.
        /// </summary>
        public string NoteToClient { get; set; }

        /// <summary>
        /// Removed Telephone Extensions.
        /// </summary>
        public Collection<string> TelephoneExtensions { get; set; }

        /// <summary>
        /// Extended Data.
        /// </summary>
        public List<ExtendedData> ExtendedData { get; set; }

        /// <summary>
        /// External Reference Ids
        /// </summary>
        public IEnumerable<ExternalReference> ExternalReferenceIds { get; set; }
    }
}
