/*
 * Shows a toast with a title and a message, and returns a Task for the caller to await.
 */
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Common.Helpers
{
    public interface IToastMessageHelper
    {
        Task Toast(string title, string message);
    }
}
