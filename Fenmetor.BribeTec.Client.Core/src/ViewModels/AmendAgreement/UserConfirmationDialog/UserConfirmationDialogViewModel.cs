/*
 * A dialog view model that asks the user to confirm a selected user and lets them switch to
 * another user first. Callers call Initialize, then DisplayAsync, which shows the dialog and
 * returns a task. That task finishes with SelectedUser when Confirm runs, or with null when the
 * user closes the dialog. The select-user command closes the dialog, opens the selection page,
 * keeps the earlier user if none was picked, and shows the dialog again. One TaskCompletionSource
 * links all these paths to the waiting caller.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectUser;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.UserConfirmationDialog
{
    public class UserConfirmationDialogViewModel : BaseDialogViewModel, IUserConfirmationDialogResult
    {
        /// <summary>
        /// Made once per instance and finished only once, so each instance serves a single awaited
        /// confirmation.
        /// </summary>
        private readonly TaskCompletionSource<SelectUserItem> _callerPageAwaitTaskCompletionSource;
        private readonly string _confirmationPopupTitle;
        private readonly string _confirmationPopupIcon;
        private INavigationService _navigationService;
        private Func<string, Task<IEnumerable<SelectUserItem>>> _getUsersFunc;
        private string _selectUserPageTitle;
        private string _pageIdentifier;
        private SelectUserItem _selectedUser;
        private TelemetryRootEventId _telemetryRootEventId;

        public UserConfirmationDialogViewModel(ITranslator translator)
        {
            _callerPageAwaitTaskCompletionSource = new TaskCompletionSource<SelectUserItem>();

            SelectUserCommand = new AsyncCommand(ExecuteSelectUserCommandAsync);
            ConfirmCommand = new AsyncCommand(ExecuteConfirmCommandAsync);

            _confirmationPopupTitle = translator.Translate("PleaseConfirmTitle");
            ConfirmationPopupLabel = translator.Translate("lblEmailWillBeSent");
            _confirmationPopupIcon = "thl-warning";
            Category = CategoryType.Journey;
        }

        public IAsyncCommand SelectUserCommand { get; }

        public IAsyncCommand ConfirmCommand { get; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.AmendApartmentUserConfirmationDialogVisited;


        public SelectUserItem SelectedUser
        {
            get => _selectedUser;
            set => SetProperty(ref _selectedUser, value);
        }

        public string ConfirmationPopupLabel { get; private set; }

        /// <summary>
        /// Must run before DisplayAsync or either command, because they use _navigationService
        /// without a null check. The selected user is written to the field directly, so no property
        /// change is raised.
        /// </summary>
        public void Initialize(
            INavigationService navigationService,
            Func<string, Task<IEnumerable<SelectUserItem>>> getUsersFunc,
            SelectUserItem selectedUser,
            string selectUserPageTitle,
            string pageIdentifier,
            TelemetryRootEventId telemetryRootEventId)
        {
            _navigationService = navigationService;
            _getUsersFunc = getUsersFunc;
            _selectedUser = selectedUser;
            _selectUserPageTitle = selectUserPageTitle;
            _pageIdentifier = pageIdentifier;
            _telemetryRootEventId = telemetryRootEventId;
        }

        public Task<SelectUserItem> DisplayAsync()
        {
            // DialogOnUserClose is passed so that closing the dialog also ends the task that
            // DisplayAsync returns.
            _navigationService.TryDisplayDialogWithContent(_confirmationPopupIcon, _confirmationPopupTitle, this, DialogOnUserClose);
            return _callerPageAwaitTaskCompletionSource.Task;
        }

        private void DialogOnUserClose()
        {
            // TrySetResult ignores a close that comes after Confirm has already set the result.
            _callerPageAwaitTaskCompletionSource.TrySetResult(null);
        }

        private async Task ExecuteSelectUserCommandAsync()
        {
            // The prompt dialog is closed before navigating, so the selection page is not shown
            // beneath it.
            await _navigationService.ClosePromptDialog().ConfigureAwait(false);
            var result = await _navigationService.NavigateToUserSelectionPageAsync(_getUsersFunc, _pageIdentifier, _selectUserPageTitle, _telemetryRootEventId).ConfigureAwait(false);
            // A null result means nothing was chosen, so the earlier selection stays.
            if (result != null)
            {
                SelectedUser = result;
            }

            // The same dialog and close callback are shown again, so the caller's task is still
            // pending and can still be finished by Confirm or close.
            _navigationService.TryDisplayDialogWithContent(_confirmationPopupIcon, _confirmationPopupTitle, this, DialogOnUserClose);
        }

        private async Task ExecuteConfirmCommandAsync()
        {
            await _navigationService.ClosePromptDialog().ConfigureAwait(false);
            // Unlike the close handler, SetResult throws InvalidOperationException if the task has
            // already finished.
            _callerPageAwaitTaskCompletionSource.SetResult(SelectedUser);
        }
    }
}
