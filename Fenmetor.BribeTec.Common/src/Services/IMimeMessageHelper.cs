/*
 * Loads a MimeKit MimeMessage asynchronously from a file name.
 */
using MimeKit;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IMimeMessageHelper
    {
        Task<MimeMessage> LoadAsync(string fileName);
    }
}
