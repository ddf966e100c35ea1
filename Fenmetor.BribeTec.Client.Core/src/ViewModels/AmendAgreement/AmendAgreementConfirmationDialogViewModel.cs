/*
 * Holds what the amendment confirmation dialog shows and runs: a message, the old (From) and new
 * (To) terms as display strings, CrmTicketInfo and a selected user, plus confirm and
 * user-selection commands. The owning journey view model fills all of these in, since the
 * constructor sets only the category.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class AmendAgreementConfirmationDialogViewModel : BaseDialogViewModel
    {
        public AmendAgreementConfirmationDialogViewModel()
        {
            Category = CategoryType.Recommendation;
        }

        /// <summary>
        /// Plain auto-properties with no change notification, so the owner assigns them before it
        /// displays the dialog.
        /// </summary>
        public string ConfirmationMessage { get; set; }
        public AsyncCommand ConfirmCommand { get; set; }
        public AsyncCommand ExecuteSelectUserCommandAsync { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string CrmTicketInfo { get; set; }
        public SelectUserItem SelectedUser { get; set; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.AmendAgreementDialog;

    }
}
