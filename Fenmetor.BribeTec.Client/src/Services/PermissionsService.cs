/*
 * Checks runtime permissions through Xamarin.Essentials and requests them when needed, returning
 * true only if the final status is Granted. Each check runs on the UI thread inside
 * RequestPermission, whose task completes after any prompt is answered. Storage permission needs
 * both read and write.
 */
using Fenmetor.BribeTec.Common.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Services
{
    [ExcludeFromCodeCoverage]
    public class PermissionsService : IPermissionsService
    {
        public async Task<bool> RequestStoragePermission()
        {
            // Read is requested first. If it is refused, write is never asked for and the result
            // is false.
            if (!await RequestStorageReadPermission())
            {
                return false;
            }

            return await RequestStorageWritePermission();
        }

        public async Task<bool> RequestStorageWritePermission()
        {
            return await RequestPermission<Permissions.StorageWrite>();
        }

        public async Task<bool> RequestStorageReadPermission()
        {
            return await RequestPermission<Permissions.StorageRead>();
        }

        public async Task<bool> RequestLocationWhenInUsePermission()
        {
            return await RequestPermission<Permissions.LocationWhenInUse>();
        }

        public async Task<bool> RequestCameraPermission()
        {
            return await RequestPermission<Permissions.Camera>();
        }

        private static Task<bool> RequestPermission<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The prompt is shown only when the permission is not already granted. A
                // permission the user has accepted returns true without any dialog.
                var status = await Permissions.CheckStatusAsync<TPermission>();
                if (status != PermissionStatus.Granted)
                {
                    status = await Permissions.RequestAsync<TPermission>();
                }
                // Granted maps to true and every other status maps to false.
                taskCompletionSource.SetResult(status == PermissionStatus.Granted);
            });
            return taskCompletionSource.Task;
        }
    }
}
