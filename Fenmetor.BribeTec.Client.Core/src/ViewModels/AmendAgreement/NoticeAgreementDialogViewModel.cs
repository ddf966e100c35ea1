/*
 * Dialog model carrying a message text for a notice agreement; it sets the retention category and
 * reports its own loaded telemetry event.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    public class NoticeAgreementDialogViewModel : BaseDialogViewModel
    {
        public NoticeAgreementDialogViewModel()
        {
            Category = CategoryType.Retention;
        }

        public string Message { get; set; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.NewNoticeAgreement_Loaded;
    }
}
