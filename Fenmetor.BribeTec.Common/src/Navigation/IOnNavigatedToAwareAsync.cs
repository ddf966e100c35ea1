using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Common.Navigation
{
    /// <summary>
    /// Runs after OnNavigatingToAsync, once the page is attached and is the active page.
    /// </summary>
    public interface IOnNavigatedToAwareAsync
    {
        /// <summary>
        /// It occurs after the OnNavigatingTo method when the page is attached to the Application with the Active Page is set to be this Page. 
        /// </summary>
        Task OnNavigatedToAsync(INavigationParameters navigationParameters);
    }
}
