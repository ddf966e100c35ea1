// Stand-in for Xamarin.Essentials' Permissions and PermissionStatus (its netstandard build only
// throws), written from the caller PermissionsService.cs: CheckStatusAsync<T> and RequestAsync<T>
// for StorageRead, StorageWrite, LocationWhenInUse and Camera, compared with Granted. A desktop
// process has no per-app permission system, so every permission is held.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Granted
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            Task.FromResult(PermissionStatus.Granted);

        public abstract class BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }
    }
}
