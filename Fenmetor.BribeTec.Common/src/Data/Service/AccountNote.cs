using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data.Service
{
    /// <summary>
    /// App-side note model; it shares its shape with AccountNoteDto but carries no JSON names, so
    /// it relies on default property-name mapping.
    /// </summary>
    public class AccountNote : ObservableObject
    {
        /// <summary>
        /// Note unique identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Note details written by Care department.
        /// </summary>
        public string AccountCare { get; set; }

        /// <summary>
        /// Note details written by centre.
        /// </summary>
        public string AccountPreference { get; set; }

        /// <summary>
        /// Associated address links.
        /// </summary>
        public List<Link> Links { get; set; }

    }
}
