/*
 * Opens the user selection page and returns a task that finishes with the user picked there. The
 * shorter overload passes a null page title to the longer one. The longer one puts the
 * user-loading function, title, page identifier and telemetry root id into awaitable navigation
 * parameters under fixed string keys, then navigates to SelectUserViewModel and waits for its
 * SelectUserItem result.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectUser
{
    public static class SelectUserNavigationServiceExtensions
    {
        public static Task<SelectUserItem> NavigateToUserSelectionPageAsync(
            this INavigationService navigationService,
            Func<string, Task<IEnumerable<SelectUserItem>>> getUsersFunc,
            string pageIdentifier,
            TelemetryRootEventId telemetryRootEventId)
        {
            return navigationService.NavigateToUserSelectionPageAsync(getUsersFunc, pageIdentifier, null, telemetryRootEventId);
        }

        public static Task<SelectUserItem> NavigateToUserSelectionPageAsync(
            this INavigationService navigationService,
            Func<string, Task<IEnumerable<SelectUserItem>>> getUsersFunc,
            string pageIdentifier,
            string pageTitle,
            TelemetryRootEventId telemetryRootEventId)
        {
            // The key strings must match the keys the selection page looks up. Renaming one on
            // only one side means the page gets nothing under that name.
            var navigationParams = new AwaitableNavigationParameters<SelectUserItem>
            {
                { "selectUserGetUsersFunc", getUsersFunc },
                { "selectUserPageTitle", pageTitle },
                { "pageIdentifier", pageIdentifier },
                { "telemetryRootEventId", telemetryRootEventId }
            };

            // The returned task finishes only when the selection page supplies its SelectUserItem
            // result.
            return navigationService.NavigateWithAwaitableResultAsync<SelectUserViewModel, SelectUserItem>(navigationParams, false);
        }
    }
}
