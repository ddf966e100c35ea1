/*
 * Serves as the Xamarin.Forms application object: it builds the Autofac container from an
 * AppSetup, shows a startup view on non-phone devices, and ties session handling to the app
 * lifecycle. OnSleep stops user activity tracking. OnResume resolves services from a short-lived
 * scope and, unless a login is in progress and only while an auth token exists, resumes tracking
 * and checks connectivity; when the network is available, it then validates the token and the
 * employee's active status, ending the session if either fails. App links are handed to a resolved
 * service.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.AppStart;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Utils.Navigation;
using Fenmetor.BribeTec.Client.Views;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Autofac;
using Xamarin.Forms;
using DateTimeHelper = Fenmetor.BribeTec.Common.Helpers.DateTimeHelper;
using StartupViewModel = Fenmetor.BribeTec.Client.Core.ViewModels.StartupViewModel;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific.AppCompat;

namespace Fenmetor.BribeTec.Client
{
    public partial class App : Application
    {
        /// <summary>
        /// When assigned, this takes precedence in CurrentApp; while null, CurrentApp falls back to
        /// Application.Current.
        /// </summary>
        private static Application _currentApp;

        private IDeviceTypeService _deviceTypeService;
        private IUserActivityTracker _userActivityTracker;

        public App()
        {
            InitializeComponent();
        }

        public App(AppSetup setup) : this()
        {
            // The container must exist before any later step, because the lazy properties and
            // every lifecycle handler resolve from AppContainer.Container.
            AppContainer.Container = setup.CreateContainer();

            // Builds four calendar instances and discards them; their only effect is that these
            // calendar types are referenced from code.
            PreventLinkerFromStrippingCommonLocalizationReferences();

            InitializeComponent();
            // Page Appearing and Disappearing are not raised when Android resumes or pauses, so
            // resume and pause handling lives in OnResume and OnSleep.
            On<Android>().SendAppearingEventOnResume(false);
            On<Android>().SendDisappearingEventOnPause(false);

            // Phones get no MainPage here; other idioms start on StartupView.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                using (var scope = AppContainer.Container.BeginLifetimeScope())
                {
                    MainPage = scope.Resolve<StartupView>();
                    // The handler is declared as null first so the lambda can refer to itself and
                    // unsubscribe, which makes the navigation run on the first Appearing only.
                    EventHandler firstLoadHandler = null;
                    firstLoadHandler = async (s, e) =>
                    {
                        MainPage.Appearing -= firstLoadHandler;
                        await MainPage.OnNavigatedToAsync(new NavigationParameters()).ConfigureAwait(false);
                    };

                    MainPage.Appearing += firstLoadHandler;
                }
            }
        }

        public static Application CurrentApp
        {
            get { return _currentApp ?? Current; }
            set { _currentApp = value; }
        }

        /// <summary>
        /// Resolved on first access and cached in the field, so later reads return the same
        /// instance.
        /// </summary>
        public IDeviceTypeService DeviceTypeService
        {
            get
            {
                if (_deviceTypeService == null)
                {
                    using (var scope = AppContainer.Container.BeginLifetimeScope())
                    {
                        _deviceTypeService = scope.Resolve<IDeviceTypeService>();
                    }
                }

                return _deviceTypeService;
            }
        }

        public IUserActivityTracker UserActivityTracker
        {
            get
            {
                if (_userActivityTracker == null)
                {
                    using (var scope = AppContainer.Container.BeginLifetimeScope())
                    {
                        _userActivityTracker = scope.Resolve<IUserActivityTracker>();
                    }
                }

                return _userActivityTracker;
            }
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            // Tracking is stopped only if it is running.
            if (UserActivityTracker.IsTrackingUserActivity)
            {
                UserActivityTracker.StopTrackingUserActivity();
            }
        }

        protected override async void OnResume()
        {
            base.OnResume();

            IApiService managerService;
            IRestService restService;
            IAuthorizationService authorizationService;
            INavigationService navigationService;
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                managerService = scope.ResolveKeyed<IApiService>("Manager");
                restService = scope.Resolve<IRestService>();
                // The same "Manager" key is resolved again and cast; the as-cast yields null if
                // the resolved object does not implement IAuthorizationService.
                authorizationService = scope.ResolveKeyed<IApiService>("Manager") as IAuthorizationService;
                navigationService = scope.Resolve<INavigationService>();
            }

            // Resume checks are skipped while an authentication is under way.
            if (authorizationService.IsUserAuthenticating) return;

            // With no token there is no session to check, so nothing further happens.
            if (!string.IsNullOrEmpty(managerService.AuthToken))
            {
                // This reads the field directly, so it depends on _userActivityTracker having been
                // set through the UserActivityTracker property.
                if (_userActivityTracker.ShouldTrackUserActivity)
                {
                    _userActivityTracker.ContinueTrackingUserActivity();
                }

                // Refreshes NetworkAvailable; the remote checks run only when it reports a
                // connection.
                await managerService.CheckIfActiveConnectionExists().ConfigureAwait(false);
                if (managerService.NetworkAvailable)
                {
                    await CheckUserActivity(restService, managerService, authorizationService, navigationService)
                        .ConfigureAwait(false);
                }
            }
        }

        protected override async void OnAppLinkRequestReceived(Uri uri)
        {
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                var appLinksService = scope.Resolve<IAppLinksService>();
                await appLinksService.HandleAppLink(uri).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Starts from isEmployeeActive = true, so only an invalid token or a fetched inactive
        /// employee ends the session.
        /// </summary>
        private async Task CheckUserActivity(IRestService restService, IApiService managerService,
            IAuthorizationService authorizationService, INavigationService navigationService)
        {
            var isEmployeeActive = true;
            var isTokenValid = await restService
                .CheckTokenIsValid(managerService.AuthToken).ConfigureAwait(false);
            if (isTokenValid)
            {
                var isEmployeeActiveLastCheckedBeforeHours =
                    DateTimeHelper.AsUtc(DateTime.Now).Subtract(authorizationService.IsUserValidCheckDate).TotalHours;
                // Example: a last check 30 hours ago gives 30 ≥ 24, so the employee is fetched; 5
                // hours skips the fetch and the employee counts as active.
                if (isEmployeeActiveLastCheckedBeforeHours >= 24)
                {
                    var currentEmployee = await authorizationService.GetCurrentEmployee();
                    // A null employee returns without updating the check date or ending the
                    // session, so the next resume tries again.
                    if (currentEmployee == null) return;
                    isEmployeeActive = currentEmployee.IsActive;
                    authorizationService.IsUserValidCheckDate = DateTimeHelper.AsUtc(DateTime.Now);
                }
            }

            if (!isTokenValid || !isEmployeeActive)
            {
                EndUserSession(managerService, authorizationService, navigationService);
            }
        }

        private void EndUserSession(IApiService managerService, IAuthorizationService authorizationService,
            INavigationService navigationService)
        {
            if (_userActivityTracker.IsTrackingUserActivity)
            {
                _userActivityTracker.StopTrackingUserActivity();
            }

            if (!string.IsNullOrEmpty(managerService.AuthToken))
            {
                // Runs on the main thread because the earlier awaits used ConfigureAwait(false)
                // and may have left it. The user is logged out before the dialog is popped and the
                // main page is replaced with the startup view.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await authorizationService.LogOut().ConfigureAwait(false);
                    await navigationService.PopDialog().ConfigureAwait(false);
                    await navigationService.ReplaceMainPageAsync<StartupViewModel>().ConfigureAwait(false);
                });
            }
        }

        private static void PreventLinkerFromStrippingCommonLocalizationReferences()
        {
            new GregorianCalendar();
            new PersianCalendar();
            new UmAlQuraCalendar();
            new ThaiBuddhistCalendar();
        }
    }
}
