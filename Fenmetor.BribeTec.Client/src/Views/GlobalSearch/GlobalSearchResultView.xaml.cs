/*
 * Shows search result pages in a web view and keeps back navigation inside the browser history
 * before leaving the page. Navigating sends links on other hosts to the device instead of the web
 * view and marks in-site loads busy. Navigated hides page chrome through injected script and
 * clears the busy and loading flags. Back actions set both flags before GoBack, so the indicator
 * stays on until Navigated fires.
 */
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Client.Core.ViewModels.GlobalSearch;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;


namespace Fenmetor.BribeTec.Client.Views.GlobalSearch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GlobalSearchResultView : BaseContentPage, Common.IView<GlobalSearchResultViewModel>, IPageLevelNavigation
    {
        /// <summary>
        /// {0} takes a CSS class name; only the first matching element is hidden, and a page
        /// without one is left unchanged.
        /// </summary>
        private const string _hideScript = "var elements = document.getElementsByClassName('{0}'); if(elements[0] != null) var result = elements[0].style.display = 'none'";
        public GlobalSearchResultView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();
        }

        public GlobalSearchResultViewModel ViewModel
        {
            get { return BindingContext as GlobalSearchResultViewModel; }
            set { BindingContext = value; }
        }

        bool IPageLevelNavigation.CanGoBack()
        {
            return Browser.CanGoBack;
        }

        public void NavigateBack()
        {
            if (Browser.CanGoBack)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel.SetBusy(true);
                    ViewModel.IsLoading = true;

                    Browser.GoBack();
                });
            }
        }

        /// <summary>
        /// Browser history is used up first; only once it is empty does this page pop itself off
        /// the navigation stack.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Browser.CanGoBack)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ViewModel.SetBusy(true);
                    ViewModel.IsLoading = true;

                    Browser.GoBack();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync().ConfigureAwait(false));
            }

            // Always stop the back button event bubbling
            return true;
        }

        void Handle_Navigated(object sender, WebNavigatedEventArgs e)
        {
            HideClass("site-header");
            HideClass("ht-pageheader");
            HideClass("hkb-article-tags");
            HideClass("hkb-feedback");
            HideClass("hkb-article-related");
            HideClass("site-footer");

            // This is where the busy state set by Navigating or a back action ends.
            ViewModel.IsLoading = false;
            ViewModel.SetBusy(false);
        }

        void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            var uriString = new Uri(e.Url);

            // A URL with an empty host, such as about:blank, stays in the web view like in-site
            // links.
            if (!uriString.Host.Equals("ithelp.example", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(uriString.Host))
            {
                try
                {
                    // Cancel is set before OpenUri, so the web view skips the external page even
                    // if opening it throws.
                    e.Cancel = true;
                    Device.OpenUri(uriString);
                }
                catch { }
            }
            else
            {
                ViewModel.SetBusy(true);
            }
        }

        void HideClass(string className)
        {
            string script = string.Format(_hideScript, className);
            Browser.Eval(script);
        }
    }
}
