using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.Extensions
{
    public static class PopupNavigationExtensions
    {
        /// <summary>
        /// Pushes the popup unless it is on the popup stack already, on the main thread. A push
        /// that fails (the page was pushed meanwhile, or another popup operation is running) is
        /// not thrown to the caller. Completes with whether the page was pushed.
        /// </summary>
        public static Task<bool> TryPushAsync(this IPopupNavigation popupNavigation, PopupPage page, bool animate = true)
        {
            if (popupNavigation == null || page == null)
            {
                return Task.FromResult(false);
            }

            return Device.InvokeOnMainThreadAsync(async () =>
            {
                if (popupNavigation.PopupStack.Contains(page))
                {
                    return false;
                }

                try
                {
                    await popupNavigation.PushAsync(page, animate).ConfigureAwait(true);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }
    }
}
