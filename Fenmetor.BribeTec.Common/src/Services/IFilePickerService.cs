/*
 * Picks a file asynchronously as a FileModel; the default maxFileSize of 9437184 is 9 × 1024 ×
 * 1024.
 */
using Fenmetor.BribeTec.Common.Data;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IFilePickerService
    {
        Task<FileModel> PickFile(uint maxFileSize = 9437184, bool skipStorageAccessRequest = false);
    }
}
