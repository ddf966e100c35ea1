/*
 * Describes feedback on a global search result as a telemetry action in the Documents area rather
 * than Services. It has an Unknown root and shouldUseParentEventId false, and records the article
 * id and the vote.
 */
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Diagnostics.Events
{
    public class SendFeedbackGlobalSearchTelemetryAction : TelemetryAction
    {
        public SendFeedbackGlobalSearchTelemetryAction(string articleId, string vote) 
            : base(TelemetryActionId.SendFeedbackGlobalSearch, 
                   TelemetryRootEventId.Unknown, 
                   TelemetryArea.Documents, 
                   shouldUseParentEventId: false)
        {
            this.CustomProperties.Add("article_id", articleId);
            this.CustomProperties.Add("vote", vote);
        }
    }
}
