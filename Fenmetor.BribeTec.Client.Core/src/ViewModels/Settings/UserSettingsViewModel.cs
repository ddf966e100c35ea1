/*
 * Shows the signed-in user's details and a translated permission level, and lets the user refresh
 * their permissions. The refresh command marks the view model busy and asks the manager service to
 * re-authorize navigation items. It then shows one of two dialogs, depending on whether
 * permissions changed. On a change, it raises a property change for CurrentPermission so bindings
 * re-read it. Errors go to telemetry, and the busy flag is always cleared at the end.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.Settings
{
    public class UserSettingsViewModel : BaseViewModel
    {
        public UserSettingsViewModel(INavigationService navigationService, Client.Services.INavigationStore navigationStore,
            IApiService managerService, IToastMessageHelper toastMessageHelper, ITranslator translator,
            ITelemetryService telemetryService, IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            Title = Translator.Translate(AppResources.TitleUserInfo);
            // The can-execute check returns !IsBusy, so the command reports itself unavailable
            // while a refresh is in progress.
            RefreshUserSettingsCommand = new AsyncCommand(ExecuteRefreshUserSettingsCommand, () => !IsBusy);
        }

        public AsyncCommand RefreshUserSettingsCommand { get; private set; }

        /// <summary>
        /// Read from ManagerService on every access rather than cached, so it reflects whatever
        /// user the service currently holds.
        /// </summary>
        public UserInfo User => ManagerService.User;

        /// <summary>
        /// Computed on each read from HasFullAccess: true gives the translated LblFull text, false
        /// gives LblDefault.
        /// </summary>
        public string CurrentPermission => ManagerService.User.HasFullAccess ? Translator.Translate(AppResources.LblFull) : Translator.Translate(AppResources.LblDefault);

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.UserSettings;

        private async Task ExecuteRefreshUserSettingsCommand()
        {
            try
            {
                // Setting busy first makes the command's can-execute check return false for the
                // duration of the refresh.
                await SetIsBusy(true).ConfigureAwait(false);

                // The result is true when re-authorization changed the user's permissions, which
                // selects the dialog and whether CurrentPermission is refreshed.
                var userPermissionHasChanged = await ManagerService.AuthorizeNavigationItems().ConfigureAwait(false);

                if (userPermissionHasChanged) // Show a message with new user permissions
                {
                    await DialogService.DisplayMessage(Translator.Translate(AppResources.LblWarning), Translator.Translate(AppResources.LblNewPermission), Translator.Translate(AppResources.Ok)).ConfigureAwait(false);

                    // CurrentPermission has no backing field or setter, so bindings only pick up
                    // the new permission level when this change is raised explicitly.
                    OnPropertyChanged(nameof(CurrentPermission));
                }
                else // Show a message to the user that permission is still the same
                {
                    await DialogService.DisplayMessage(Translator.Translate(AppResources.LblWarning), Translator.Translate(AppResources.LblNoNewPermission), Translator.Translate(AppResources.Ok)).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                // The exception is tracked and swallowed; the user sees no dialog on failure.
                Telemetry.TrackError(e);
            }
            finally
            {
                // Runs on success and on error, so the busy state and the command's availability
                // are always restored.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
    }
}
