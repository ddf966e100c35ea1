/*
 * Runs the app's startup sequence when the startup screen is shown. It checks for a stored token
 * through the local authorization service and offers a store update. After an upgrade across a
 * configured version it may log the user out once. It then signs in directly or asks for a device
 * type first. Authenticate, SelectDeviceType and HandleAccessTokenNotAvailable call one another,
 * so a failed sign-in leads back to the device type picker, and choosing Web terminates the app. A
 * successful sign-in initializes the manager service, stores a default language if none is set and
 * replaces the main page with the category list.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Plugin.LatestVersion.Abstractions;
using Xamarin.Forms;
using Fenmetor.BribeTec.Common.Navigation;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    /// <summary>
    /// Startup screen view model whose navigation entry point drives sign-in, update prompts and
    /// the one-time post-upgrade logout.
    /// </summary>
    public class StartupViewModel : BaseViewModel
    {
        /// <summary>
        /// Taken from the manager service argument, so it signs in against the same object that
        /// ManagerService wraps.
        /// </summary>
        private readonly IAuthorizationService _authorizationService;
        private readonly ISettingsService _settingsService;
        private readonly ILocalize _localize;
        private readonly Manager _manager;
        /// <summary>
        /// Taken from the separate local service argument and used only to read a stored token and,
        /// through LocalApiService, to reset tables.
        /// </summary>
        private readonly IAuthorizationService _localAuthorizationService;
        private readonly IAppVersionHelper _appVersionHelper;
        private readonly ICloseApplication _closeApplication;
        private readonly IConfiguration _configuration;
        private readonly ILatestVersion _latestVersion;
        private readonly IDeviceHelper _deviceHelper;
        /// <summary>
        /// Fallback shown when no version helper is supplied.
        /// </summary>
        private string _appVersion = "1.0";
        private IDeviceTypeService _deviceTypeService;
        private string _loadingMessage;

        /// <summary>
        /// Both IApiService arguments are cast with "as", so a service that does not implement
        /// IAuthorizationService or Manager leaves the matching field null and the later calls on
        /// it fail.
        /// </summary>
        public StartupViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IApiService localAuthorizationService,
            ISettingsService settingsService,
            IDialogService dialogService,
            ILocalize localize,
            IDeviceTypeService deviceTypeService,
            IAppVersionHelper appVersionHelper,
            ITranslator translator,
            ICloseApplication closeApplication,
            IConfiguration configuration,
            ILatestVersion latestVersion,
            IDeviceHelper deviceHelper,
            ITelemetryService telemetryService) : base(navigationService: navigationService,
                                                       navigationStore: navigationStore,
                                                       managerService: managerService,
                                                       toastMessageHelper: null,
                                                       translator: translator,
                                                       telemetryService: telemetryService,
                                                       dialogService: dialogService)
        {
            Category = CategoryType.Startup;

            _manager = managerService as Manager;
            _settingsService = settingsService;
            _localize = localize;
            _authorizationService = managerService as IAuthorizationService;
            _deviceTypeService = deviceTypeService;
            _appVersionHelper = appVersionHelper;
            _localAuthorizationService = localAuthorizationService as IAuthorizationService;
            _closeApplication = closeApplication;
            _configuration = configuration;
            _latestVersion = latestVersion;
            _deviceHelper = deviceHelper;

            // Uses the helper's version when both the helper and its Version are non-null, else
            // keeps "1.0".
            this.AppVersion = _appVersionHelper?.Version ?? _appVersion;
            this.Title = this.Translator.Translate("LoginTitle");
            this._loadingMessage = " " + this.Translator.Translate("LoadingDataMessage");
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.Startup;

        /// <summary>
        /// Gets or sets the version number displayed in the app.
        /// </summary>
        /// <value>The app version.</value>
        public string AppVersion
        {
            get { return _appVersion; }
            set { SetProperty(ref _appVersion, value); }
        }

        public IDeviceTypeService DeviceTypeService
        {
            get
            {
                return _deviceTypeService;
            }
            set
            {
                SetProperty(ref _deviceTypeService, value);
            }
        }

        public string VersionString => this.AppVersion;

        public string StoreVersion => Device.RuntimePlatform == "UWP" ? _appVersionHelper.Version.Substring(0,_appVersionHelper.Version.Length- 2) : _appVersionHelper.Version;

        public string LoadingMessage
        {
            get { return _loadingMessage; }
            set { SetProperty(ref _loadingMessage, value); }
        }

        /// <summary>
        /// Entry point of the whole startup flow; every exception is caught and tracked, and the
        /// finally block clears the busy state on every exit path, including the early returns.
        /// </summary>
        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            try
            {
                // Set before the checks below so the screen shows busy even when the method
                // returns early.
                await SetIsBusy(true).ConfigureAwait(false);

                // Returning to this page by back navigation does not rerun startup.
                if (navigationParameters.NavigationMode == NavigationMode.Back)
                    return;

                // Without a LocalApiService the whole flow is skipped, including sign-in and the
                // device type choice.
                var localApiService = _localAuthorizationService as LocalApiService;
                if (localApiService == null)
                    return;

                // On the very first launch the local tables are reset before the stored token is
                // read.
                if (_appVersionHelper.IsFirstLaunchEver)
                {
                    await localApiService.ResetAllTables().ConfigureAwait(false);
                }

                // Read before the update check and the migration block; the migration block may
                // set it to false after logging out.
                var hasAccessToken = await HasAccessToken().ConfigureAwait(false);

                TelemetryService.TrackScreenEvent(this);
                TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                {
                    { "Message", "1. Preparing data to check if migration is needed"},
                    {"IfExpression", (hasAccessToken && _appVersionHelper.IsFirstLaunchForCurrentVersion).ToString()},
                    {"LogOutAppVersionNeeded", _configuration.GetString("versionWithLogoutNeeded").ToString()},
                    {"CurrentAppVersion", _appVersionHelper.Version?.ToString()},
                    {"PreviousAppVersion", _appVersionHelper.PreviousVersion?.ToString()},
                    {"HasAccessToken", hasAccessToken.ToString()},
                    {"IsFirstLaunchForCurrentVersion", _appVersionHelper.IsFirstLaunchForCurrentVersion.ToString()},
                });

                // The platform name and store-formatted version decide whether the server reports
                // a newer build; a null reply skips the popup.
                var lastVersionControl = await ManagerService.GetVersionInformation(Device.RuntimePlatform.ToString(), StoreVersion);

                // A blocking update ends in TerminateApplication inside ShowUpdateAppPopup, so the
                // sign-in steps below only matter for non-blocking updates.
                if (lastVersionControl != null
                    && lastVersionControl.HasNewVersionAvailableOnStore)
                {
                    await ShowUpdateAppPopup(lastVersionControl.BlockUserToLogin, lastVersionControl.Title, lastVersionControl.Message, lastVersionControl.NavigateUrl);
                }

                // The migration logout is considered only on the first launch of this version and
                // only when a token is stored.
                if (hasAccessToken
                    && _appVersionHelper.IsFirstLaunchForCurrentVersion)
                {
                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        { "Message", "2. Auto Log Out line reached"}
                    });

                    // The configured value must parse as a Version; a parse failure jumps to the
                    // catch block and skips sign-in and device type selection.
                    var logOutAppVersionNeeded = new Version(_configuration.GetString("versionWithLogoutNeeded"));
                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        { "Message", "3. Auto Log Out line reached"}
                    });
                    var currentAppVersion = new Version(_appVersionHelper.Version);
                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        { "Message", "4. Auto Log Out line reached"}
                    });
                    // An empty previous version falls back to a fixed version, so a missing
                    // history still takes part in the comparison below.
                    var previousAppVersion = !string.IsNullOrEmpty(_appVersionHelper.PreviousVersion) ? new Version(_appVersionHelper.PreviousVersion) : new Version("2.10.0.0");

                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        { "Message", "5. Auto Log Out line reached"}
                    });
                    // The key doubles as the default, so a device that never migrated returns
                    // "MigratedVersion", which never equals a real version string.
                    var migratedVersion = _settingsService.GetValue("MigratedVersion", "MigratedVersion");
                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        { "Message", "6. Auto Log Out line reached"}
                    });
                    var isMigrated = false;
                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        { "Message", "7. Auto Log Out line reached"}
                    });

                    if (previousAppVersion < logOutAppVersionNeeded
                        && currentAppVersion >= logOutAppVersionNeeded
                        && migratedVersion != _appVersionHelper.Version)
                    {
                        TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                        {
                            { "Message", "8. Auto Log Out line reached"}
                        });
                        await _authorizationService.LogOut().ConfigureAwait(false);
                        TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                        {
                            { "Message", "9. Auto Log Out line reached"}
                        });
                        // Clearing the flag sends the flow to the device type picker below instead
                        // of direct sign-in.
                        hasAccessToken = false;
                        TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                        {
                            { "Message", "10. Auto Log Out line reached"}
                        });
                        // Recording the current version makes the migrated-version test false on
                        // later launches, so the logout happens once per version.
                        _settingsService.AddOrUpdateValue("MigratedVersion", _appVersionHelper.Version);
                        TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                        {
                            { "Message", "11. Auto Log Out line reached"}
                        });
                        isMigrated = true;
                    }

                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        { "Message", isMigrated? "12. Application migrated, and user auto logged out" : "12. No Migration needed" },
                        {"IfExpression", (previousAppVersion < logOutAppVersionNeeded && currentAppVersion >= logOutAppVersionNeeded && migratedVersion != _appVersionHelper.Version).ToString()},
                        { "MigratedVersion", migratedVersion.ToString()},
                        {"LogOutAppVersionNeeded", logOutAppVersionNeeded.ToString()},
                        {"CurrentAppVersion", currentAppVersion.ToString()},
                        {"PreviousAppVersion", previousAppVersion.ToString()},
                    });
                }

                TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                {
                    { "Message", "13. Auto Log Out line reached"}
                });
                // Only a phone (the device that keeps its sign-in, see Manager) with a stored token
                // signs in directly; every other case, including after the forced logout, asks for a
                // device type first.
                if (_deviceTypeService.CurrentDeviceType == DeviceType.Phone & hasAccessToken)
                {
                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        { "Message", "14. Auto Log Out line reached"}
                    });
                    await Authenticate().ConfigureAwait(false);
                }
                else
                {
                    TelemetryService.TrackDebugInfo(new Dictionary<string, string>
                    {
                        { "Message", "15. Auto Log Out line reached"}
                    });
                    await SelectDeviceType().ConfigureAwait(false);
                }

                // After sign-in finishes, the user's home centre is saved as the centre context
                // when none is saved; if there is no user or home centre, null is saved.
                if (await ((INavigationContext)NavigationService).GetViewContext<Location>(ContextType.Centre).ConfigureAwait(false) == null)
                {
                    await ((INavigationContext)NavigationService).SaveViewContext<Location>(ManagerService?.User?.HomeCentre, ContextType.Centre).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex, new Dictionary<string, string>
                {
                    { "Message", "25. Exception catched "},
                });
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Awaits the picker result, stores it as the current device type, then terminates for Web
        /// or signs in for any other type. Errors are tracked and swallowed.
        /// </summary>
        public async Task SelectDeviceType()
        {
            try
            {
                var userSelectedDeviceType = await PresentDeviceTypePicker().ConfigureAwait(false);

                // Stored before sign-in so later checks of CurrentDeviceType see the user's
                // choice.
                _deviceTypeService.CurrentDeviceType = userSelectedDeviceType;

                if (userSelectedDeviceType == DeviceType.Web)
                {
                    _closeApplication?.TerminateApplication();
                }
                else
                {
                    await Authenticate().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }
        }

        /// <summary>
        /// Bridges the modal picker to an awaitable result. The task source travels in the
        /// navigation parameters, and the returned task finishes only when whoever reads that
        /// parameter completes it.
        /// </summary>
        public Task<DeviceType> PresentDeviceTypePicker()
        {
            var tcs = new TaskCompletionSource<DeviceType>();
            // The modal push is marshalled to the main thread; this method returns the pending
            // task at once without waiting for the push.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var navParams = new NavigationParameters
                {
                    { "selectDeviceTaskCompletionSource", tcs }
                };

                try
                {
                    await NavigationService.PushModalAsync<DeviceTypePickerViewModel>(navParams);
                }
                catch (Exception ex)
                {
                    // A failed push faults the returned task, so SelectDeviceType's catch block
                    // receives the exception instead of waiting forever.
                    tcs.TrySetException(ex);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// Checks the connection, then signs in through the manager's authorization service. A
        /// non-empty access token leads to app initialization; an empty token or any exception
        /// leads back to the picker flow.
        /// </summary>
        private async Task Authenticate()
        {
            try
            {
                await ManagerService.CheckIfActiveConnectionExists().ConfigureAwait(false);
                var account = await _authorizationService.AuthenticateUserAsync().ConfigureAwait(false);

                // Unlike HasAccessToken, an empty token string counts as no token here.
                if (!string.IsNullOrEmpty((account?.AccessToken)))
                {
                    await HandleAccessTokenAvailable().ConfigureAwait(false);
                }
                else
                {
                    await HandleAccessTokenNotAvailable().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // On failure the user is logged out and sent through the no-token path before the
                // error is tracked, so tracking waits until that path returns.
                await _authorizationService.LogOut().ConfigureAwait(false);
                await HandleAccessTokenNotAvailable().ConfigureAwait(false);
                await TelemetryService.TrackError(ex);
            }
        }

        /// <summary>
        /// Initializes the manager service, makes sure a language setting exists, then replaces the
        /// main page so the startup page leaves the navigation stack.
        /// </summary>
        private async Task HandleAccessTokenAvailable()
        {
            TelemetryService.TrackDebugInfo(new Dictionary<string, string> {
                { "Message", "STARTUP: StartupViewModel HandleAccessTokenAvailable - start initialization data for app" }
            });
            // A cache date still at DateTime.MinValue gets the longer "please wait" message while
            // InitializeAsync runs.
            if (this._manager.StaticCacheDate == DateTime.MinValue)
            {
                this.LoadingMessage = this.Translator.Translate("LoginPleaseWaitMessage");
            }

            await ManagerService.InitializeAsync().ConfigureAwait(false);
            this.LoadingMessage = "  " + this.Translator.Translate("LoadingDataMessage");

            // A missing or blank language setting is filled from the device culture. For example,
            // "en-UK" is kept, while "fr-FR" or a null culture gives "en-US".
            if (string.IsNullOrWhiteSpace(_settingsService.GetValue("LanguageSettings", string.Empty)))
            {
                List<string> supportedLanguages = new List<string>() { "en-US", "en-UK" };
                CultureInfo deviceCulture = _localize.DeviceCultureInfo;
                var defaultLanguage = deviceCulture != null && supportedLanguages.Contains(deviceCulture.Name) ? deviceCulture.Name : "en-US";
                _settingsService.AddOrUpdateValue("LanguageSettings", defaultLanguage);
            }

            await NavigationService.ReplaceMainPageAsync<CategoryListViewModel>().ConfigureAwait(false);
        }

        /// <summary>
        /// Warns about a missing network, then reopens the device type picker, so the user can
        /// retry sign-in or choose Web to close the app.
        /// </summary>
        private async Task HandleAccessTokenNotAvailable()
        {
            if (!ManagerService.NetworkAvailable)
            {
                await DialogService.DisplayMessage(Translator.Translate("NoInternetConnectionLabel"),
                    Translator.Translate("ConnectYourDeviceMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }

            await SelectDeviceType().ConfigureAwait(false);
        }

        /// <summary>
        /// Checks the locally stored account without going through the manager service's sign-in.
        /// </summary>
        private async Task<bool> HasAccessToken()
        {
            var userAccount = await _localAuthorizationService.AuthenticateUserAsync().ConfigureAwait(false);
            // Any non-null token, including an empty one, counts as present.
            return userAccount?.AccessToken != null;
        }

        /// <summary>
        /// A blocking update shows a message, opens the store URL, logs out and then terminates the
        /// app from the finally block. A non-blocking update only offers to open the store.
        /// </summary>
        private async Task ShowUpdateAppPopup(bool blockUserToRunTheApp, string dialogTitle, string dialogMessage, string storeUrl)
        {
            try
            {
                if (blockUserToRunTheApp)
                {
                    await DialogService.DisplayMessage(
                        dialogTitle,
                        dialogMessage,
                        Translator.Translate("LblUpdate"))
                        .ConfigureAwait(false);
                    // Only the blocking path opens the server-supplied URL; the optional path uses
                    // the store lookup instead.
                    await _deviceHelper.OpenUrl(storeUrl).ConfigureAwait(false);

                    await _authorizationService.LogOut().ConfigureAwait(false);
                }
                else
                {
                    var openAppStore = await DialogService.ConfirmAsync(
                        dialogTitle,
                        dialogMessage,
                        Translator.Translate("LblUpdate"),
                        Translator.Translate("No"));

                    if (openAppStore)
                    {
                        await _latestVersion.OpenAppInStore();
                    }
                }
            }
            catch (Exception ex)
            {
                // If any dialog or store call throws, the server-supplied store URL is opened as a
                // fallback before the error is tracked.
                await _deviceHelper.OpenUrl(storeUrl);
                await TelemetryService.TrackError(ex);
            }
            finally
            {
                // Kept in finally so a blocking update terminates the app even when the dialog or
                // logout throws.
                if (blockUserToRunTheApp)
                {
                    _closeApplication.TerminateApplication();
                }
            }
        }
    }
}
