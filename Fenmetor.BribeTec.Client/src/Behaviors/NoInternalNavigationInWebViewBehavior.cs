/*
 * Keeps a WebView from navigating inside itself by cancelling each navigation it attempts and
 * handing the URL to the device helper to open instead. The one exception is the very first
 * navigation on iOS, which is let through.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Behaviors
{
    [ExcludeFromCodeCoverage]
    public class NoInternalNavigationInWebViewBehavior : Behavior<WebView>
    {
        private readonly IDeviceHelper _deviceHelper;
        /// <summary>
        /// The first Navigating event sets this to false on every platform, so the iOS exemption
        /// applies only once per behavior instance.
        /// </summary>
        private bool _isFirstTimeNavigation = true;

        public NoInternalNavigationInWebViewBehavior()
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _deviceHelper = scope.Resolve<IDeviceHelper>();
            }
        }

        protected override void OnAttachedTo(WebView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.Navigating += Bindable_Navigating;
        }

        protected override void OnDetachingFrom(WebView bindable)
        {
            bindable.Navigating -= Bindable_Navigating;
            base.OnDetachingFrom(bindable);
        }

        private async void Bindable_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (_isFirstTimeNavigation)
            {
                _isFirstTimeNavigation = false;
                if (Device.RuntimePlatform == Device.iOS) return;
            }
            // Cancelling before the await stops the WebView's own load even while OpenUrl is still
            // running.
            e.Cancel = true;
            await _deviceHelper.OpenUrl(e.Url).ConfigureAwait(false);

        }
    }
}
