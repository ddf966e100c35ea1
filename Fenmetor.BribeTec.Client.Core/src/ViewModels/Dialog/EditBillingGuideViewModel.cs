using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// Guide dialog of upcoming billing that explains which billing change goes through which
    /// action; its text is all in the view.
    /// </summary>
    public class EditBillingGuideViewModel : BaseDialogViewModel
    {
        public EditBillingGuideViewModel()
        {
            Category = CategoryType.BillingAndPayments;
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.Guide;
    }
}
