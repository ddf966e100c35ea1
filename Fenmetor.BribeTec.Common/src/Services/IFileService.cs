/*
 * Writes a byte array to a file path and checks whether a path exists.
 */
namespace Fenmetor.BribeTec.Common.Services
{
    public interface IFileService
    {
        void WriteAllBytes(string filePath, byte[] bytes);

        bool CheckIfExist(string filePath);
    }
}
