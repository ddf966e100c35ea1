using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Common.Navigation
{
    /// <summary>
    /// Awaited before leaving the page; returning false cancels the navigation and the page stays
    /// active.
    /// </summary>
    public interface ICanNavigateAwayAwareAsync
    {
        /// <summary>
        /// It occurs before whenever the user is attempting to navigate to a Page while.
        /// Returns true for Safe Navigation and returns false to disable Navigation.
        /// </summary>
        Task<bool> CanNavigateAwayAsync(INavigationParameters navigationParameters);
    }
}
