/*
 * Holds the filters for one ticket search: a query string and a cancellation source given at
 * construction, plus optional criteria that callers set afterwards. The class only carries values
 * and does no validation or querying, so consumers decide how unset filters are treated. Nullable
 * dates and orders stay null until set, collections stay null, and the three Include flags start
 * false.
 */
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
        /// <summary>
        /// Neither argument is checked, so a null query string or a null source is stored as given.
        /// </summary>
        public OperationsSearchServiceRequest(string queryString, CancellationTokenSource cts)
        {
            QueryString = queryString;
            CancellationTokenSource = cts;
        }

        public string QueryString { get; set; }

        /// <summary>
        /// The class never cancels or disposes this source; that is left to whoever holds it.
        /// </summary>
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

        /// <summary>
        /// The From and To pairs are never compared with each other, so a From later than its To is
        /// stored as given.
        /// </summary>
        public DateTime? CreatedFrom { get; set; }

        public DateTime? CreatedTo { get; set; }

        public string RequestorEmailAddress { get; set; }

        public QueryOrder? CreateDateOrder { get; set; }

        public ODataQueryOperator StateQueryOperator { get; set; } = ODataQueryOperator.Equals;

        /// <summary>
        /// State has no initializer, so it holds TicketStatus's zero value until set, and nothing
        /// here marks it as unset.
        /// </summary>
        public TicketStatus State { get;  set; }

        public Continuation Token { get; set; }

        public DateTime? ResolvedDateFrom { get; set; }

        public DateTime? ResolvedDateTo { get; set; }

        public QueryOrder? ResolvedDateQueryOrder { get; set; }

        public DateTime? ClosedDateFrom { get; set; }

        public DateTime? ClosedDateTo { get; set; }

        public QueryOrder? ClosedDateQueryOrder { get; set; }

        public IEnumerable<TicketTag> Tags { get; set; }

        public string SearchText { get; set; }

        public string Requester { get; set; }

        public string BusinessLineType { get; set; }

        public string AccountId { get; set; }

        /// <summary>
        /// Each Include flag defaults to false, and none of them is required to be true.
        /// </summary>
        public bool IncludeOpen { get; set; }

        public bool IncludeInProgress { get; set; }

        public bool IncludeClosed { get; set; }

        public DateTime? MinDate { get; set; }

        public DateTime? MaxDate { get; set; }

        public DateTime? MinModifiedDate { get; set; }

        public DateTime? MaxModifiedDate { get; set; }

        public IEnumerable<int> Category { get; set; }

        public IEnumerable<int> SubCategory { get; set; }

        public IEnumerable<string> OperationsAgents { get; set; }

        public IList<string> SiteFilter { get; set; }

        public IList<int> Queue { get; set; }

        public NonCommercialFilterOption NonCommercialFilterOption { get; set; }
    }
}
