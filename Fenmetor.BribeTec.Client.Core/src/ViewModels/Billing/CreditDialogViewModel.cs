using System.Collections.Generic;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Billing
{
    /// <summary>
    /// Credit history of one invoice line item: one row per credit already made or in progress.
    /// </summary>
    public class CreditDialogViewModel : BaseDialogViewModel
    {
        private IEnumerable<Credit> _credits;

        public CreditDialogViewModel(IEnumerable<Credit> credits)
        {
            Category = CategoryType.Billing;
            _credits = credits;
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.CreditHistory;

        public IEnumerable<Credit> Credits
        {
            get => _credits;
            set => SetProperty(ref _credits, value);
        }
    }
}
