using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Common.Navigation
{
    /// <summary>
    /// Awaited after the page has been left, with the same parameters given to the navigation.
    /// </summary>
    public interface IOnNavigatedFromAwareAsync
    {
        /// <summary>
        /// It occurs when current Page has been Navigated Away from
        /// </summary>
        Task OnNavigatedFromAsync(INavigationParameters navigationParameters);
    }
}
