using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    /// <summary>
    /// Interface containing methods relevant for Xamarin file viewers.
    /// </summary>
    public interface IOpenFile
    {
        /// <summary>
        /// Opens the file on the phone.
        /// </summary>
        /// <param name="filePath">The full path to the file.</param>
        /// <param name="contentType">The MIME content type.</param>
        /// <returns>Asynchronous method</returns>
        Task OpenFileAsync(string filePath, string contentType);
    }
}
