using System;
using System.Collections.ObjectModel;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// Check-out request with no JSON attributes, so property names go over the wire unchanged.
    /// </summary>
    public class BookingCheckoutCommand
    {
        public BookingCheckoutCommand()
        {
            // Starts empty so callers can add removed extensions without a null check.
            TelephoneExtensions = new Collection<string>();
        }

        /// <summary>
        /// Booking Id.
        /// </summary>
        public string BookingId { get; set; }

        /// <summary>
        /// Check-Out date.
        /// </summary>
        public DateTime CheckOutDate { get; set; }

        /// <summary>
        /// Note to Location.
        /// </summary>
        public string NoteToLocation { get; set; }

        /// <summary>
        /// Note to Client.
        /// </summary>
        public string NoteToClient { get; set; }

        /// <summary>
        /// Additional Fee.
        /// </summary>
        public decimal AdditionalFee { get; set; }
        
        /// <summary>
        /// Raise Invoice.
        /// </summary>
        public bool RaiseInvoice { get; set; }

        /// <summary>
        /// Removed Telephone Extensions.
        /// </summary>
        public Collection<string> TelephoneExtensions { get; set; }
    }
}
