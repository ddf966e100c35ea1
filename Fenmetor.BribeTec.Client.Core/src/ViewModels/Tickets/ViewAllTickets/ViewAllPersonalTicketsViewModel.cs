/*
 * Lists tickets belonging to the signed-in user. Both CRM and Samanage searches are filtered by
 * the user's email rather than by location or company. Samanage results are further narrowed to
 * four personal categories and one tag. Closed tickets are limited to a configurable number of
 * past days, which is read once from configuration and cached. Dynamics tickets are kept out of
 * the "my team" group, while every other source defers to the base rule.
 */
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Tickets;
using Fenmetor.BribeTec.Common.Data.Tickets.Enum;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets
{
    public class ViewAllPersonalTicketsViewModel : ViewAllTicketsBaseViewModel
    {
        /// <summary>
        /// Kept so the closed-ticket window can be read lazily on first use instead of in the
        /// constructor.
        /// </summary>
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Null means the setting has not been read yet.
        /// </summary>
        private int? _numberOfDaysInThePastForClosedTickets;

        public ViewAllPersonalTicketsViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            IFormatSourceFactory formatSourceFactory,
            IConfiguration configuration,
            ITranslator translatorService,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IDeviceHelper deviceHelper)
            : base(navigationService, 
                  navigationStore, 
                  managerService, 
                  toastMessageHelper, 
                  formatSourceFactory, 
                  configuration,
                  translatorService,
                  telemetryService, 
                  dialogService,
                  deviceHelper)
        {
            _configuration = configuration;
            Category = CategoryType.Personal;
        }

        /// <summary>
        /// Days back from today (UTC) within which closed tickets are shown.
        /// </summary>
        private int NumberOfDaysInThePastForClosedTickets
        {
            get
            {
                if (_numberOfDaysInThePastForClosedTickets == null)
                {
                    // int.Parse throws when the setting is missing or not an integer. Because the
                    // field stays null in that case, the next access tries again. After one
                    // successful parse, the value is never re-read.
                    _numberOfDaysInThePastForClosedTickets = int.Parse(_configuration.GetString("personalTicketsNumberOfDaysForClosedTickets"));
                }
                return _numberOfDaysInThePastForClosedTickets.Value;
            }
        }

        protected override string GetMyTeamGroupTitle()
        {
            // Replaces the base group title with the personal-team wording looked up by
            // translation key.
            return Translator.Translate("LblMyPersonalTeamTickets");
        }
        protected override bool GetIsTicketInMyTeamGroup(Ticket ticket)
        {
            // CRM tickets never join the team group in this view. Tickets from other sources use
            // the base class's test.
            if (ticket.TicketSource == TicketSource.Dynamics)
            {
                return false;
            }
            return base.GetIsTicketInMyTeamGroup(ticket);
        }

        /// <summary>
        /// C# takes default parameter values from the declaration a call is compiled against. This
        /// Ascending default therefore applies only to calls made through this class's type; calls
        /// through the base type use the base declaration's default.
        /// </summary>
        protected override Task<IEnumerable<Ticket>> RetrieveCrmTickets(
            string query,
            IEnumerable<TicketStatus> statuses,
            DateTime? toDate,
            DateTime? fromDate,
            QueryOrder? createDateQueryOrder,
            Continuation continuationToken,
            DateTime? resolvedDateFrom = null,
            DateTime? resolvedDateTo = null,
            QueryOrder? resolvedDateQueryOrder = QueryOrder.Ascending,
            DateTime? closedDateFrom = null,
            DateTime? closedDateTo = null,
            QueryOrder? closedDateQueryOrder = null
            )
        {
            // No location or company filter is applied. Tickets are matched by the signed-in
            // user's email as requestor.
            var request = new OperationsSearchServiceRequest(query, CancellationTokenSource)
            {
                Source = TicketSource.Dynamics,
                StatusReasonIds = statuses,
                CreatedFrom = fromDate,
                CreatedTo = toDate,
                RequestorEmailAddress = ManagerService.User.Email,
                CreateDateOrder = createDateQueryOrder,
                Token = continuationToken,
                ResolvedDateFrom = resolvedDateFrom,
                ResolvedDateTo = resolvedDateTo,
                ResolvedDateQueryOrder = resolvedDateQueryOrder,
                ClosedDateFrom = closedDateFrom,
                ClosedDateTo = closedDateTo,
                ClosedDateQueryOrder = closedDateQueryOrder
            };

            return ManagerService.SearchServiceRequests(request);
        }

        protected override Task<IEnumerable<Ticket>> RetrieveSamanageTickets(
            string query, 
            DateTime? toDate, 
            DateTime? fromDate, 
            TicketStatus state, 
            QueryOrder? createDateQueryOrder, 
            ODataQueryOperator stateQueryOperator,
            Continuation continuationToken,
            DateTime? resolvedDateFrom = null,
            DateTime? resolvedDateTo = null,
            QueryOrder? resolvedDateQueryOrder = null,
            DateTime? closedDateFrom = null,
            DateTime? closedDateTo = null,
            QueryOrder? closedDateQueryOrder = null
            )
        {
            // Samanage results are limited to the four personal categories below, the user's email
            // and the Dallas tag, all combined in one request.
            var request = new OperationsSearchServiceRequest(query, CancellationTokenSource)
            {
                Source = TicketSource.Samanage,
                CategoryIds = new TicketCategory[]
                {
                    TicketCategory.ProblemsAffectingMe,
                    TicketCategory.RequestsForMe,
                    TicketCategory.MyIncidents,
                    TicketCategory.MyServiceRequests
                },
                CreatedFrom = fromDate,
                CreatedTo = toDate,
                State = state,
                CreateDateOrder = createDateQueryOrder,
                RequestorEmailAddress = ManagerService.User.Email,
                StateQueryOperator = stateQueryOperator,
                Token = continuationToken,
                ResolvedDateFrom = resolvedDateFrom,
                ResolvedDateTo = resolvedDateTo,
                ResolvedDateQueryOrder = resolvedDateQueryOrder,
                ClosedDateFrom = closedDateFrom,
                ClosedDateTo = closedDateTo,
                ClosedDateQueryOrder = closedDateQueryOrder,
                Tags = new[] { Fenmetor.BribeTec.Common.Data.Tickets.Enum.TicketTag.Dallas }.AsEnumerable()
            };

            return ManagerService.SearchServiceRequests(request);
        }

        protected override DateTime? GetMinClosedDate()
        {
            // Subtracting from the UTC date gives midnight UTC. With a setting of 30, the minimum
            // closed date is midnight 30 days before the current UTC day, and a negative setting
            // would move it into the future.
            var minClosedDate = DateTime.UtcNow.Date.AddDays(-NumberOfDaysInThePastForClosedTickets);
            return minClosedDate;
        }
    }
}
