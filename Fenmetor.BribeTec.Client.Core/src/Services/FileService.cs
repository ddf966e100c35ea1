/*
 * Wraps System.IO.File: the existence check returns false for a missing, null or empty path, and
 * writing replaces any existing file's contents.
 */
using Fenmetor.BribeTec.Common.Services;
using System.IO;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class FileService : IFileService
    {
        public bool CheckIfExist(string filePath)
        {
            return File.Exists(filePath);
        }

        public void WriteAllBytes(string filePath, byte[] bytes)
        {
            File.WriteAllBytes(filePath, bytes);
        }
    }
}
