/*
 * Shows alerts, confirmations and action sheets on the application's current main page. Each
 * method creates a TaskCompletionSource, posts the dialog to the UI thread and returns the
 * source's task. That task completes with the user's answer when the dialog closes, so callers can
 * await it from background threads.
 */
using Fenmetor.BribeTec.Common.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Services
{
    public class DialogService : IDialogService
    {
        public Task DisplayMessage(string title, string message, string action)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The task's result is only a signal that the alert was dismissed.
                // ConfigureAwait(false) lets SetResult run off the UI thread.
                await Application.Current.MainPage.DisplayAlert(title, message, action).ConfigureAwait(false);
                taskCompletionSource.SetResult(true);
            });

            return taskCompletionSource.Task;
        }

        public Task<bool> ConfirmAsync(string title, string message, string accept, string decline)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // True when the accept button is tapped and false for decline.
                var result=await Application.Current.MainPage.DisplayAlert(title, message, accept, decline).ConfigureAwait(false);
                taskCompletionSource.SetResult(result);
            });

            return taskCompletionSource.Task;
        }

        public Task<string> DisplaySelectionSheetAsync(string title, params string[] selections)
        {
            var taskCompletionSource = new TaskCompletionSource<string>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The cancel button reads "Cancel" and no destructive button is passed. The task's
                // result is the text of the button the user pressed.
                var result = await Application.Current.MainPage.DisplayActionSheet(title, "Cancel", null, selections).ConfigureAwait(false);
                taskCompletionSource.SetResult(result);
            });

            return taskCompletionSource.Task;
        }

        public Task<bool> DisplaySelectionDialogAsync(string title, string message, string accept, string reject)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Behaves like ConfirmAsync: tapping accept gives true and tapping reject gives
                // false.
                bool result = await Application.Current.MainPage.DisplayAlert(title, message, accept, reject).ConfigureAwait(false);
                taskCompletionSource.SetResult(result);
            });
            return taskCompletionSource.Task;
        }
    }
}
