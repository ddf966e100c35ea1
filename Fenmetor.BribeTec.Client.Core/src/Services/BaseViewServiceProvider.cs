/*
 * Groups the status bar color helper and the navigation service into one object whose read-only
 * properties are set once in the constructor, so both can be passed along as a single dependency.
 */
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    public class BaseViewServiceProvider : IBaseViewServiceProvider
    {
        public BaseViewServiceProvider(IStatusBarColorHelper statusBarColorHelper, INavigationService navigationService)
        {
            StatusBarColorHelper = statusBarColorHelper;
            NavigationService = navigationService;
        }
        public IStatusBarColorHelper StatusBarColorHelper { get; }
        public INavigationService NavigationService { get; }
    }
}
