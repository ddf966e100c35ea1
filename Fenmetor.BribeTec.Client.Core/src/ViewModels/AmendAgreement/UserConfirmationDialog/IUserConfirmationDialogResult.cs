/*
 * Describes a user-selection dialog that Initialize configures with a navigation service, a user
 * lookup taking a string, a starting selection, a page title, an identifier and a telemetry root;
 * DisplayAsync returns a SelectUserItem.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.UserConfirmationDialog
{
    public interface IUserConfirmationDialogResult
    {
        void Initialize(INavigationService navigationService, Func<string, Task<IEnumerable<SelectUserItem>>> getUsersFunc, SelectUserItem selectedUser, string selectUserPageTitle, string pageIdentifier, TelemetryRootEventId telemetryRootEventId);

        Task<SelectUserItem> DisplayAsync();
    }
}
