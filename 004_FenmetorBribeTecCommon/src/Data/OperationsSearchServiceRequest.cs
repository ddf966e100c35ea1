namespace Fenmetor.BribeTec.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Tickets.Enum;
    using Fenmetor.BribeTec.Common.Helpers;

    /// <summary>
    /// Ticket search filter. The constructor sets only QueryString and the cancellation source.
    /// Every other filter is optional.
    /// </summary>
    public class OperationsSearchServiceRequest
    {
        public OperationsSearchServiceRequest(string queryString, CancellationTokenSource cts)
        {
            QueryString = queryString;
            CancellationTokenSource = cts;
        }

        public string QueryString { get; set; }

        public CancellationTokenSource CancellationTokenSource { get; set; }

        public string LocationNumbers { get; set; }

        public string CompanyId { get; set; }

        /// <summary>
        /// Defaults are the CRM source and the Equals operator, so State is matched by equality
        /// unless StateQueryOperator is changed.
        /// </summary>
        public TicketSource Source { get;  set; } = TicketSource.CRM;

        public IEnumerable<TicketStatus> StatusReasonIds { get; set; }

        public IEnumerable<TicketCategory> CategoryIds { get; set; }

        public DateTime? CreatedFrom { get; set; }

        public DateTime? CreatedTo { get; set; }

        public string RequestorEmailAddress { get; set; }

        public QueryOrder? CreateDateOrder { get; set; }

        public ODataQueryOperator StateQueryOperator { get; set; } = ODataQueryOperator.Equals;

        public TicketStatus State { get;  set; }

        public Continuation Token { get; set; }

        public DateTime? ResolvedDateFrom { get; set; }

        public DateTime? ResolvedDateTo { get; set; }

        public QueryOrder? ResolvedDateQueryOrder { get; set; }

        public DateTime? ClosedDateFrom { get; set; }

        public DateTime? ClosedDateTo { get; set; }

        public QueryOrder? ClosedDateQueryOrder { get; set; }

        public IEnumerable<TicketTag> Tags { get; set; }
    }
}
