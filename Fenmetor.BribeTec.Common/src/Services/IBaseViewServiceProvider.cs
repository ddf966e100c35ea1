/*
 * Gives read-only access to a status bar color helper and the navigation service.
 */
using Fenmetor.BribeTec.Common.Helpers;

namespace Fenmetor.BribeTec.Common.Services
{
    public interface IBaseViewServiceProvider
    {
        IStatusBarColorHelper StatusBarColorHelper { get; }
        INavigationService NavigationService { get; }        
    }
}
