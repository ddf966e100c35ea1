/*
 * Hosts the app's flyout shell: it puts a category view in the flyout, shows a home page in the
 * detail pane through the navigation service, and handles the hardware back button. On a root
 * page, back needs a second press within 2.3 seconds before the base handler gets it. On deeper
 * pages that implement INavigationController, the page is asked whether it may leave, and the
 * outcome is applied on the main thread. A flag blocks overlapping back checks.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Navigation
{

    public partial class NavigationHost : PrimaryNavigationHost, IView<CategoryListViewModel>, IDisposableExtended, IDisposable
    {
        private readonly INavigationService _navigationService;
        private readonly IToastMessageHelper _toastHelper;
        /// <summary>
        /// Set from the start of an asynchronous back check until its main-thread continuation
        /// finishes; while set, extra presses return false.
        /// </summary>
        private bool _isNavigatingBack;
        /// <summary>
        /// Null until the first "press again" toast; compared with now to decide whether a press
        /// counts as the second.
        /// </summary>
        private DateTime? _lastTimeBackButtonPressed;

        public NavigationHost(
            IBaseViewServiceProvider baseViewServiceProvider,
            IToastMessageHelper toastMessageHelper,
            CategoryViewModel categoryViewModel)
        {
            InitializeComponent();

            var categoryView = new CategoryView(baseViewServiceProvider)
            {
                ViewModel = categoryViewModel
            };

            // Placeholder detail; SetHomePage replaces it once the main thread runs the queued
            // update.
            Detail = new NavigationPage(categoryView);

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                IsGestureEnabled = false;
            }

            if (Device.Idiom != TargetIdiom.Unsupported)
            {
                FlyoutLayoutBehavior = FlyoutLayoutBehavior.Split;
            }

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }

            _navigationService = baseViewServiceProvider.NavigationService;
            _toastHelper = toastMessageHelper;

            SetHomePage();
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (!IsDisposed)
            {
                BindingContext = null;

                IsDisposed = true;
            }
        }

        private void SetHomePage()
        {
            var initialPage = _navigationService.CreateAndBindView<HomePageViewModel>();
            // Category is set before the navigating-to hooks run.
            initialPage.ViewModel.Category = CategoryType.Welcome;

            // Both the view and its view model may take the hook; each gets empty parameters, and
            // the returned tasks are not awaited.
            if (initialPage is IOnNavigatingToAwareAsync navigatingVm)
            {
                navigatingVm.OnNavigatingToAsync(new Core.Utils.Navigation.NavigationParameters());
            }

            if (initialPage?.ViewModel is IOnNavigatingToAwareAsync vm)
            {
                vm.OnNavigatingToAsync(new Core.Utils.Navigation.NavigationParameters());
            }

            // Queued on the main thread, so the home page appears after the constructor returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                Detail = new NavigationPage(initialPage as Page);
            });
        }

        public CategoryListViewModel ViewModel
        {
            get => _flyoutPage.ViewModel;
            set => _flyoutPage.ViewModel = value;
        }

        protected override bool OnBackButtonPressed()
        {
            var page = (Detail as NavigationPage)?.CurrentPage;

            // Example: a press at 0 s toasts and returns true; a press at 1.5 s skips the toast
            // and reaches the base handler; a press at 3 s toasts again.
            if (ShouldCareAboutPressingBtnTwice())
            {
                var seconds = SecondsSinceLastTimePressingBackButton();

                if (seconds == null || seconds > 2.3)
                {
                    _toastHelper.Toast(string.Empty, "Press again to exit");
                    _lastTimeBackButtonPressed = DateTime.Now;
                    return true;
                }
            }
            else if (page is INavigationController navigationController)
            {
                if (_isNavigatingBack)
                {
                    return false;
                }
                _isNavigatingBack = true;

                // A true result navigates back through the service; false hands the press to the
                // base handler.
                navigationController.OnNavigatingAway().ContinueWith(t =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (t.Result)
                        {
                            await _navigationService.NavigateBackAsync().ConfigureAwait(false);
                        }
                        else
                        {
                            base.OnBackButtonPressed();
                        }
                        _isNavigatingBack = false;
                    });
                });

                // Consumes the press now; the real navigation happens later in the continuation.
                return true;
            }

            return base.OnBackButtonPressed();
        }

        private bool ShouldCareAboutPressingBtnTwice()
        {
            // With the phone flyout open, back is not treated as an exit attempt.
            if (Device.Idiom == TargetIdiom.Phone && IsPresented)
            {
                return false;
            }

            // True only when the detail stack holds just its root page; false if Detail is not a
            // NavigationPage.
            return (Detail as NavigationPage)?.Navigation.NavigationStack.Count == 1;
        }

        private double? SecondsSinceLastTimePressingBackButton()
        {
            // Null timestamp gives null, which the caller treats as a first press.
            return (DateTime.Now - _lastTimeBackButtonPressed)?.TotalSeconds;
        }
    }
}
