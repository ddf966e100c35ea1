/*
 * Requests storage (general, write and read), location-when-in-use and camera permissions
 * asynchronously, each reporting its result as a bool.
 */
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IPermissionsService
    {
        Task<bool> RequestStoragePermission();

        Task<bool> RequestStorageWritePermission();

        Task<bool> RequestStorageReadPermission();

        Task<bool> RequestLocationWhenInUsePermission();

        Task<bool> RequestCameraPermission();
    }
}
