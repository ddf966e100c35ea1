/*
 * Most methods forward to the full INavigationService overload, filling in a fresh
 * NavigationParameters, animated true and modal false where the caller gives none. The awaitable
 * navigation waits first for the navigation call and then for a result the opened page sets. The
 * confirmation dialog builds its view model, wires the submit command, and turns the user's answer
 * into a Task through a TaskCompletionSource. Both the submit command and the close callback can
 * settle that source.
 */
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.Core.Extensions
{
    /// <summary>
    /// The short forms of INavigationService's calls: no parameters means an empty set, navigation
    /// is animated and not modal unless said otherwise.
    /// </summary>
    public static class NavigationServiceExtensions
    {
        public static Task<bool> NavigateAsync<TViewModel>(this INavigationService navigationService, INavigationParameters navigationParameters = null, bool animated = true)
            where TViewModel : IViewModel
        {
            // Passes false as the modal flag of the full overload, which the modal push below sets
            // to true. A null parameter set becomes an empty one.
            return navigationService.NavigateAsync<TViewModel>(navigationParameters ?? new NavigationParameters(), animated, false);
        }

        public static Task<bool> PushModalAsync<TViewModel>(this INavigationService navigationService, INavigationParameters navigationParameters)
            where TViewModel : IViewModel
        {
            // Always animated, and only this short form passes true for the modal flag.
            return navigationService.NavigateAsync<TViewModel>(navigationParameters ?? new NavigationParameters(), true, true);
        }

        public static Task<bool> NavigateBackAsync(this INavigationService navigationService, INavigationParameters navigationParameters = null)
        {
            return navigationService.NavigateBackAsync(navigationParameters ?? new NavigationParameters(), true);
        }

        /// <summary>
        /// A call with a bool argument binds to this overload rather than the one above. It always
        /// sends an empty parameter set.
        /// </summary>
        public static Task<bool> NavigateBackAsync(this INavigationService navigationService, bool animated)
        {
            return navigationService.NavigateBackAsync(new NavigationParameters(), animated);
        }

        public static Task<bool> NavigateBackToAsync<TViewModel>(this INavigationService navigationService)
            where TViewModel : IViewModel
        {
            return navigationService.NavigateBackToAsync<TViewModel>(new NavigationParameters(), true);
        }

        public static Task<bool> ReplaceMainPageAsync<TViewModel>(this INavigationService navigationService)
            where TViewModel : IViewModel
        {
            return navigationService.ReplaceMainPageAsync<TViewModel>(new NavigationParameters());
        }

        public static Task<bool> ReplaceDetailPageAsync<TViewModel>(this INavigationService navigationService, INavigationParameters navigationParameters)
            where TViewModel : IViewModel
        {
            // Unlike the other short forms, a null parameter set is passed on as null instead of
            // being replaced by an empty one.
            return navigationService.ReplaceDetailPageAsync<TViewModel>(navigationParameters, true);
        }

        /// <summary>
        /// Opens the page and completes with the result the page sets on the parameters'
        /// TaskCompletionSource.
        /// </summary>
        public static async Task<TResult> NavigateWithAwaitableResultAsync<TViewModel, TResult>(this INavigationService navigationService, AwaitableNavigationParameters<TResult> navigationParameters, bool animated = true)
            where TViewModel : IViewModel
        {
            // The completion source is taken before navigating. The returned task finishes only
            // once the opened page sets a result on it; the navigation's own bool result is
            // ignored.
            var completion = navigationParameters.TaskCompletionSource;
            await navigationService.NavigateAsync<TViewModel>(navigationParameters, animated, false).ConfigureAwait(false);
            return await completion.Task.ConfigureAwait(false);
        }

        /// <summary>
        /// Shows the description with a confirm button. Completes with true once the user
        /// confirms (the dialog is then closed) and with false when the user closes the dialog.
        /// </summary>
        public static Task<bool> TryDisplayConfirmationDialogWithDescription(this INavigationService navigationService, string icon, string title, string description, TelemetryEventId telemetryEventId)
        {
            // Continuations run asynchronously, so code awaiting the answer does not run inside
            // the submit command or the close callback that sets the result.
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The close callback reads this flag, and it stays false unless the submit command ran
            // first.
            var confirmed = false;
            var dialog = new ConfirmationDialogWithDescriptionViewModel(navigationService, telemetryEventId)
            {
                Title = title,
                Description = description,
            };
            dialog.SubmitCommand = new AsyncCommand(async () =>
            {
                // Closing may report through the close callback too; it then answers true as well.
                confirmed = true;
                await dialog.CloseAsync().ConfigureAwait(false);
                // TrySetResult keeps only the first answer, so a later call from the close
                // callback changes nothing.
                answer.TrySetResult(true);
            });

            // The returned task is settled only by the submit command or by this close callback.
            navigationService.TryDisplayDialogWithContent(icon, title, dialog, () => answer.TrySetResult(confirmed));
            return answer.Task;
        }
    }
}
