using System.Collections.Generic;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// Lists the credit requests about to be sent (the queued ones and the current one) and lets
    /// the user confirm them all, or queue the current one and credit another line item.
    /// </summary>
    public class CreditConfirmationDialogViewModel : BaseDialogViewModel
    {
        private IEnumerable<CreditRequest> _creditRequests;
        private string _message;
        private bool _isConfirmAndCreditAnotherItemVisible;

        public CreditConfirmationDialogViewModel()
        {
            Category = CategoryType.Billing;
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ConfirmCredit;

        public AsyncCommand ConfirmCommand { get; set; }

        public AsyncCommand ConfirmAndCreditAnotherItemCommand { get; set; }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public IEnumerable<CreditRequest> CreditRequests
        {
            get => _creditRequests;
            set => SetProperty(ref _creditRequests, value);
        }

        public bool IsConfirmAndCreditAnotherItemVisible
        {
            get => _isConfirmAndCreditAnotherItemVisible;
            set => SetProperty(ref _isConfirmAndCreditAnotherItemVisible, value);
        }
    }
}
