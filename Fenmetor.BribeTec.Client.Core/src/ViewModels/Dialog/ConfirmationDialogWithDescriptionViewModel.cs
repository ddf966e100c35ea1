using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// A text and a confirm button. The opener sets the text and the command the button runs; the
    /// dialog is closed through the navigation service it was opened with.
    /// </summary>
    public class ConfirmationDialogWithDescriptionViewModel : BaseDialogViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly TelemetryEventId _telemetryEventId;
        private string _description;
        private AsyncCommand _submitCommand;

        public ConfirmationDialogWithDescriptionViewModel(INavigationService navigationService, TelemetryEventId telemetryEventId = TelemetryEventId.Confirm)
        {
            _navigationService = navigationService;
            _telemetryEventId = telemetryEventId;
        }

        public override TelemetryEventId TelemetryEventId => _telemetryEventId;

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        /// <summary>
        /// Run by the confirm button.
        /// </summary>
        public AsyncCommand SubmitCommand
        {
            get => _submitCommand;
            set => SetProperty(ref _submitCommand, value);
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public Task CloseAsync() => _navigationService.PopDialog();
    }
}
