/*
 * Runs the navigation hooks for a Xamarin.Forms page, offering each one first to the page and then
 * to its BindingContext view model, so either or both can take part. Each call is awaited before
 * the next one starts.
 */
#nullable enable

using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Utils.Navigation
{
    public static class PageExtensions
    {
        public static Task<bool> CanNavigateAwayAsync(this Page page, INavigationParameters navigationParameters)
        {
            // If the page itself answers, its result is final and the view model is not asked.
            if (page is ICanNavigateAwayAwareAsync canNavigateAwayPage)
            {
                return canNavigateAwayPage.CanNavigateAwayAsync(navigationParameters);
            }

            if (page.BindingContext is ICanNavigateAwayAwareAsync canNavigateAwayAsync)
            {
                return canNavigateAwayAsync.CanNavigateAwayAsync(navigationParameters);
            }

            // When neither the page nor its binding context implements the interface, leaving is
            // always allowed.
            return Task.FromResult(true);
        }

        public static async Task OnNavigatingToAsync(this Page page, INavigationParameters navigationParameters)
        {
            if (page is IOnNavigatingToAwareAsync viewNavigatingToAsync)
            {
                // Both calls run when both implement the interface; if BindingContext is the page
                // itself, the hook runs twice.
                await viewNavigatingToAsync.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            }

            // The binding context is read after the page's hook finishes, so a page that swaps its
            // view model there hands off to the new one.
            object? pageBindingContext = page.BindingContext;

            if (pageBindingContext is IOnNavigatingToAwareAsync viewModelNavigatingToAsync)
            {
                await viewModelNavigatingToAsync.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);
            }
        }

        public static async Task OnNavigatedFromAsync(this Page page, INavigationParameters navigationParameters)
        {
            if (page is IOnNavigatedFromAwareAsync viewNavigatedFromAsync)
            {
                await viewNavigatedFromAsync.OnNavigatedFromAsync(navigationParameters).ConfigureAwait(false);
            }

            // Same order as OnNavigatingToAsync: page first, then whatever BindingContext is after
            // that.
            object? pageBindingContext = page.BindingContext;

            if (pageBindingContext is IOnNavigatedFromAwareAsync viewModelNavigatedFromAsync)
            {
                await viewModelNavigatedFromAsync.OnNavigatedFromAsync(navigationParameters).ConfigureAwait(false);
            }
        }

        public static async Task OnNavigatedToAsync(this Page page, INavigationParameters navigationParameters)
        {
            if (page is IOnNavigatedToAwareAsync viewNavigatedToAsync)
            {
                await viewNavigatedToAsync.OnNavigatedToAsync(navigationParameters).ConfigureAwait(false);
            }

            object? pageBindingContext = page.BindingContext;

            if (pageBindingContext is IOnNavigatedToAwareAsync viewModelNavigatedToAsync)
            {
                await viewModelNavigatedToAsync.OnNavigatedToAsync(navigationParameters).ConfigureAwait(false);
            }
        }
    }
}
