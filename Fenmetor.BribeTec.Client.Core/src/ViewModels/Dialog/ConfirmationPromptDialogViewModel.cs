using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// A yes/no question. DisplayAsync opens it and completes with the answer: true for Yes, false
    /// for No or when the dialog is closed.
    /// </summary>
    public class ConfirmationPromptDialogViewModel : BaseDialogViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly TelemetryEventId _telemetryEventId;
        private TaskCompletionSource<bool> _answer;
        private string _description;

        public ConfirmationPromptDialogViewModel(INavigationService navigationService, TelemetryEventId telemetryEventId = TelemetryEventId.Confirm)
        {
            _navigationService = navigationService;
            _telemetryEventId = telemetryEventId;
            ConfirmCommand = new AsyncCommand(() => AnswerAsync(true));
            CancelCommand = new AsyncCommand(() => AnswerAsync(false));
        }

        public override TelemetryEventId TelemetryEventId => _telemetryEventId;

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public AsyncCommand ConfirmCommand { get; }

        public AsyncCommand CancelCommand { get; }

        /// <summary>
        /// Opens the dialog; each call waits for its own answer.
        /// </summary>
        public Task<bool> DisplayAsync(string icon)
        {
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _answer = answer;
            _navigationService.TryDisplayDialogWithContent(icon, Title, this, () => answer.TrySetResult(false));
            return answer.Task;
        }

        private async Task AnswerAsync(bool confirmed)
        {
            // Answered before closing, so a close callback raised by the pop cannot turn a Yes
            // into a No.
            _answer?.TrySetResult(confirmed);
            await _navigationService.PopDialog().ConfigureAwait(false);
        }
    }
}
