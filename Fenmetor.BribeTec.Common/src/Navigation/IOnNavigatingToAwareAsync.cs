using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Common.Navigation
{
    /// <summary>
    /// Only raised by NavigationService navigation, so code here must not be the sole setup path
    /// for pages shown another way.
    /// </summary>
    public interface IOnNavigatingToAwareAsync
    {
        /// <summary>
        /// It occurs on the Page when you are Navigating To the current Page.
        /// It occurs only when navigating using NavigationService.
        /// It does not occur when navigating using Shiny or if the App is "reset" by setting Application.MainPage = new NavigationPage(new MainPage());
        /// </summary>
        Task OnNavigatingToAsync(INavigationParameters navigationParameters);
    }
}
