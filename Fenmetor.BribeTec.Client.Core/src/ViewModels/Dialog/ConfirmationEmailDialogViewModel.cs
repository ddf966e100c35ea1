/*
 * Collects one e-mail address in a dialog and returns it to the caller as a task result. The
 * validatable field carries a required rule and an e-mail rule, and its IsValid notifications are
 * passed on to IsValidEmail and to the confirm command's enabled state. DisplayAsync stores a new
 * completion source. Confirm fills it with the trimmed address, and the navigation service's close
 * callback fills it with null. Both use TrySetResult, so whichever comes first decides the result.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Dialog
{
    /// <summary>
    /// Asks for the address a confirmation e-mail goes to. Confirm is enabled only for one valid
    /// address; DisplayAsync completes with it, or with null when the dialog is closed.
    /// </summary>
    public class ConfirmationEmailDialogViewModel : BaseDialogViewModel
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// The completion source of the latest DisplayAsync call; confirm completes only this one.
        /// </summary>
        private TaskCompletionSource<string> _answer;
        private string _description;

        public ConfirmationEmailDialogViewModel(INavigationService navigationService, ITranslator translator, string email = null)
        {
            _navigationService = navigationService;
            ConfirmationEmail = new ValidatableObject<string>();
            ConfirmationEmail.AddRule(new RequiredValidationRule<string> { ValidationMessage = translator.Translate("InvalidEmailMessage") });
            ConfirmationEmail.AddRule(new EmailValidationRule<string> { ValidationMessage = translator.Translate("InvalidEmailMessage") });
            // Subscribed before Value is set and Validate runs, so the first validation already
            // raises IsValidEmail; ConfirmCommand does not exist yet at that point, which is why
            // the handler calls it with a null-conditional.
            ConfirmationEmail.PropertyChanged += ConfirmationEmail_PropertyChanged;
            ConfirmationEmail.Value = email;
            // Validated at once so Confirm's enabled state matches the prefilled address from the
            // start, not only after the first edit.
            ConfirmationEmail.Validate();
            ConfirmCommand = new AsyncCommand(ExecuteConfirmCommandAsync, () => IsValidEmail);
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ConfirmEmail;

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public ValidatableObject<string> ConfirmationEmail { get; }

        public bool IsValidEmail => ConfirmationEmail.IsValid;

        public AsyncCommand ConfirmCommand { get; }

        /// <summary>
        /// Opens the dialog; each call waits for its own answer.
        /// </summary>
        public Task<string> DisplayAsync(string icon)
        {
            // RunContinuationsAsynchronously stops the caller's continuation from running inline
            // inside TrySetResult, that is inside the confirm command or the close callback.
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            _answer = answer;
            // The callback captures the local answer, not _answer, so closing completes this
            // call's task even after a later call has replaced the field.
            _navigationService.TryDisplayDialogWithContent(icon, Title, this, () => answer.TrySetResult(null));
            return answer.Task;
        }

        private void ConfirmationEmail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ValidatableObject<string>.IsValid))
            {
                OnPropertyChanged(nameof(IsValidEmail));
                ConfirmCommand?.ChangeCanExecute();
            }
        }

        private async Task ExecuteConfirmCommandAsync()
        {
            // The result is set before the pop, so a close callback that follows finds the task
            // completed and its null is ignored; leading and trailing spaces are removed from the
            // address.
            _answer?.TrySetResult(ConfirmationEmail.Value.Trim());
            await _navigationService.PopDialog().ConfigureAwait(false);
        }
    }
}
