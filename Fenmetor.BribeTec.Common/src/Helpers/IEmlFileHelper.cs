/*
 * Downloads an EML file and exposes the parsed message. INotifyPropertyChanged lets bindings
 * refresh when EmlMessage changes.
 */
using Fenmetor.BribeTec.Common.Data;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public interface IEmlFileHelper : INotifyPropertyChanged
    {
        EmlMessage EmlMessage { get; set; }
        /// <summary>
        /// Returns true or false to report the outcome of the download.
        /// </summary>
        Task<bool> DownloadEmlFile(string url);
    }
}
