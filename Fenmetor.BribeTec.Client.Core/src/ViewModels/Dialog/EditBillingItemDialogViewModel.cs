using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// Action choice offered for an upcoming billing item; the owning screen wires
    /// EarlyTerminationCommand. The button follows whether the command can run.
    /// </summary>
    public class EditBillingItemDialogViewModel : BaseDialogViewModel
    {
        private AsyncCommand _earlyTerminationCommand;

        public EditBillingItemDialogViewModel(INavigationService navigationService)
        {
            Category = CategoryType.BillingAndPayments;
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.EarlyTermination;

        public AsyncCommand EarlyTerminationCommand
        {
            get => _earlyTerminationCommand;
            set
            {
                if (_earlyTerminationCommand != null)
                {
                    _earlyTerminationCommand.CanExecuteChanged -= EarlyTerminationCommand_CanExecuteChanged;
                }

                SetProperty(ref _earlyTerminationCommand, value);

                if (_earlyTerminationCommand != null)
                {
                    _earlyTerminationCommand.CanExecuteChanged += EarlyTerminationCommand_CanExecuteChanged;
                }

                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// False while the early termination is running (or when no command is wired), so the
        /// button cannot start it twice.
        /// </summary>
        public bool IsEnabled => EarlyTerminationCommand?.CanExecute() ?? false;

        private void EarlyTerminationCommand_CanExecuteChanged(object sender, System.EventArgs e)
            => OnPropertyChanged(nameof(IsEnabled));
    }
}
