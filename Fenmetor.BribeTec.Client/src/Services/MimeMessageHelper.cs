using System.IO;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using MimeKit;

namespace Fenmetor.BribeTec.Client.Services
{
    /// <summary>
    /// Reads a stored e-mail (.eml) file into a MIME message.
    /// </summary>
    public class MimeMessageHelper : IMimeMessageHelper
    {
        private readonly IFileHelper _fileHelper;

        public MimeMessageHelper(IFileHelper fileHelper)
        {
            _fileHelper = fileHelper;
        }

        /// <summary>
        /// A bare file name is looked up in the download folder, where downloaded messages are
        /// kept; a full path is read as it is.
        /// </summary>
        public Task<MimeMessage> LoadAsync(string fileName)
        {
            var path = Path.IsPathRooted(fileName) ? fileName : _fileHelper.GetDownloadFilePath(fileName);
            return MimeMessage.LoadAsync(path);
        }
    }
}
