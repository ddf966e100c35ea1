/*
 * Collects screen, dialog, action, debug and error telemetry and sends each event to every
 * registered provider. Each event gets a composite id, device and app details, the signed-in user,
 * the current ops role and location, and a session id that stays fixed for the life of the
 * service. Messaging-center notifications drive the shared state: authentication sets the user on
 * providers and loads location, role and excluded event ids; a centre change reloads them; logout
 * clears them. Before reaching providers, events are dropped if their composite id is excluded,
 * and all events are dropped while a debugger is attached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics.Events;

using Xamarin.Forms;
using EnumExtensions = Fenmetor.BribeTec.Common.EnumExtensions;

namespace Fenmetor.BribeTec.Diagnostics
{
    public class TelemetryService : ITelemetryService
    {
        /// <summary>
        /// Filled once by InitializeProviders from the constructor. The order of this list is the
        /// order in which every event and error reaches providers.
        /// </summary>
        private List<ITelemetryProvider> _telemetryProviders;
        private readonly IAppVersionHelper _appVersionHelper;
        private readonly IDeviceInfoReader _deviceInfoReader;

        /// <summary>
        /// The services are resolved from the container on first use, not in the constructor, so
        /// they only need to be registered by the time an event is tracked or a notification
        /// arrives. The manager instance supplies the signed-in user and remote lookups; the
        /// local-store instance reads cached centre locations.
        /// </summary>
        private readonly Lazy<IApiService> _managerServiceLazy;
        private readonly Lazy<INavigationService> _navigationServiceLazy;
        private readonly Lazy<IApiService> _localApiServiceLazy;

        /// <summary>
        /// Composite event ids that must not be sent. While this is null, which is the case until
        /// configuration first loads, nothing is excluded.
        /// </summary>
        private List<string> _excludedKeys = null;
        
        /// <summary>
        /// Written by InitializeConfiguration and HandleLoggedOut, and read while building every
        /// event.
        /// </summary>
        private Location _currentLocation = null;
        private OpsRoleDto _currentOpsRole = null;
        
        /// <summary>
        /// Created once per service instance and stamped on every event, including events after a
        /// logout and a new login.
        /// </summary>
        private readonly string _sessionId;

        private const string MessageKey = "Message";
        private const string StackTraceKey = "StackTrace";
        /// <summary>
        /// Role code reported when a user is signed in but no ops role was loaded for them.
        /// </summary>
        private const string OtherOpsRoleId = "OTH";

        public TelemetryService(IEnumerable<ITelemetryProvider> telemetryProviders, IContainerProvider containerProvider, IAppVersionHelper appVersionHelper, IDeviceInfoReader deviceInfoReader)
        {
            _appVersionHelper = appVersionHelper;
            _deviceInfoReader = deviceInfoReader;

            // Providers are initialized synchronously, so Initialized is already complete.
            // TrackError and SetLoggedUserId still await it before touching the provider list.
            Initialized = InitializeProviders(telemetryProviders);
            
            _sessionId = Guid.NewGuid().ToString();
            
            // Each handler reloads or clears the user, role and location used to enrich later
            // events.
            MessagingCenter.Subscribe<AuthenticatedEvent>(this, AuthenticatedEvent.EventName, HandleAuthenticated);
            MessagingCenter.Subscribe<SelectedCenterChangedEvent>(this, "SelectedCenterChangedEvent", HandleCenterChanged);
            MessagingCenter.Subscribe<UserLoggedOutEvent>(this, "UserLoggedOutEvent", HandleLoggedOut);
            
            _navigationServiceLazy = new Lazy<INavigationService>(() => containerProvider.Resolve<INavigationService>());
            _managerServiceLazy = new Lazy<IApiService>(() => containerProvider.ResolveKeyed<IApiService>("Manager"));
            _localApiServiceLazy = new Lazy<IApiService>(() => containerProvider.ResolveKeyed<IApiService>("LocalStore"));
        }

        public Task Initialized { get; private set; }

        protected  INavigationService NavigationService => _navigationServiceLazy.Value;
        protected IApiService LocalApiService => _localApiServiceLazy.Value;
        protected IApiService ManagerService => _managerServiceLazy.Value;

        /// <summary>
        /// Async void, so callers can neither await it nor catch its exceptions. Screens whose root
        /// id is None are not tracked at all; the others get an id of the form
        /// THU_&lt;type&gt;_&lt;area&gt;_&lt;root&gt;_&lt;screen&gt;, because screens pass no
        /// parent.
        /// </summary>
        public async void TrackScreenEvent(IViewModel viewModel)
        {
            if (viewModel.TelemetryRootEventId == TelemetryRootEventId.None) return;
            
            var area = MapCategoryToArea(viewModel.Category);
            var screenEvent = await CreateTelemetryEvent(
                area,
                TelemetryType.Screen,
                viewModel.TelemetryEventId.GetDescription(),
                null,
                viewModel.TelemetryRootEventId.GetDescription());

            TryTrackEvent(screenEvent);
        }

        /// <summary>
        /// The dialog takes the parent page's area, root id and event id, which gives an id of the
        /// form THU_&lt;type&gt;_&lt;area&gt;_&lt;root&gt;_&lt;parentPage&gt;_&lt;dialog&gt;.
        /// </summary>
        public async void TrackDialogEvent(IDialogViewModel dialog, IViewModel parentPage)
        {
            var area = MapCategoryToArea(parentPage.Category);
            var dialogEvent = await CreateTelemetryEvent(
                area,
                TelemetryType.Dialog,
                dialog.TelemetryEventId.GetDescription(),
                parentPage?.TelemetryEventId.GetDescription(),
                parentPage.TelemetryRootEventId.GetDescription());

            TryTrackEvent(dialogEvent);
        }

        /// <summary>
        /// Area, root id and parent id each fall back to the navigation service's current view
        /// model when the caller passes NotSet or None. If no view model is current, the area
        /// becomes Other and the root and parent stay null.
        /// </summary>
        public async Task TrackActionEvent(TelemetryActionId actionId, TelemetryRootEventId customRootEventId, TelemetryEventId parentEventId,
            TelemetryArea customArea, Dictionary<string, string> actionCustomProperties, bool shouldUseParentEventId)
        {
            TelemetryArea area = customArea;
            if (area == TelemetryArea.NotSet) area = NavigationService.CurrentViewModel != null ? MapCategoryToArea(NavigationService.CurrentViewModel.Category) : TelemetryArea.Other;

            var rootId = customRootEventId != TelemetryRootEventId.None
                ? customRootEventId.GetDescription()
                : NavigationService.CurrentViewModel?.TelemetryRootEventId.GetDescription();
            var finalParentEventId = parentEventId != TelemetryEventId.None
                ? parentEventId.GetDescription()
                : NavigationService.CurrentViewModel?.TelemetryEventId.GetDescription();

            // An empty string, unlike null, makes CreateTelemetryEvent use it in place of the
            // parent when building the composite id. An empty page segment is dropped, so an
            // action X under parent P gives ..._<root>_X instead of ..._<root>_P_X, while
            // ParentEventId still carries P.
            string customParentEventId = null;
            if (!shouldUseParentEventId)
            {
                customParentEventId = string.Empty;
            }

            var actionEvent = await CreateTelemetryEvent(
                area,
                TelemetryType.Action,
                actionId.GetDescription(),
                finalParentEventId,
                rootId,
                actionCustomProperties,
                customParentEventId);

            TryTrackEvent(actionEvent);
        }

        /// <summary>
        /// Starts the async overload without awaiting it, so this returns before the event is built
        /// or sent.
        /// </summary>
        public void TrackActionEvent(ITelemetryAction action)
        {
            TrackActionEvent(action.ActionId, action.CustomRootId, action.CustomParentEventId,
                action.CustomArea, action.CustomProperties, action.ShouldUseParentEventId).ConfigureAwait(false);
        }

        /// <summary>
        /// Debug events carry no event or parent id, so their composite id ends with the
        /// DebugInfoV1 root description. If that one id is excluded, all debug info is suppressed.
        /// </summary>
        public async void TrackDebugInfo(Dictionary<string, string> сustomProperties)
        {
            var debugEvent = await CreateTelemetryEvent(
                TelemetryArea.Other,
                TelemetryType.Debug,
                null,
                null,
                TelemetryRootEventId.DebugInfoV1.GetDescription(),
                сustomProperties
            );

            TryTrackEvent(debugEvent);
        }

        public Task TrackError(Exception exception) => TrackError(exception, null);
        /// <summary>
        /// Errors bypass both the exclusion list and the debugger check. An exception from awaiting
        /// or from a provider ends the loop, so later providers miss that error, and the exception
        /// is discarded.
        /// </summary>
        public async Task TrackError(Exception exception, Dictionary<string, string> properties)
        {
            try
            {
                await Initialized.ConfigureAwait(false);
                foreach (var provider in _telemetryProviders)
                {
                    provider.TrackError(exception, properties);
                }
            }
            catch (Exception e)
            {
                // swallow exception
            }
        }

        /// <summary>
        /// When the argument is omitted, CallerMemberName supplies the calling method's name. The
        /// tracker is handed this service.
        /// </summary>
        public ITracker CreateTracker(string name, [CallerMemberName] string callerMemberName = "")
        {
            var data = new TelemetryData { Name = name, CallerMemberName = callerMemberName };
            return new Tracker(data, this);
        }

        /// <summary>
        /// Passes the user id to each provider; HandleLoggedOut passes null. Failures are discarded
        /// in the same way as in TrackError.
        /// </summary>
        private async Task SetLoggedUserId(string userId)
        {
            try
            {
                await Initialized.ConfigureAwait(false);
                foreach (var provider in _telemetryProviders)
                {
                    provider.SetLoggedUserId(userId);
                }
            }
            catch (Exception e)
            {
                // swallow exception
            }
        }

        /// <summary>
        /// Loads the location first, because the exclusion lookup needs its location number. Then
        /// it loads the ops role from the user's HR job description, then the excluded event ids
        /// for that user and location. Any exception is reported as debug info with its message and
        /// stack trace instead of being thrown, and fields assigned before the failure keep their
        /// new values.
        /// </summary>
        private async Task InitializeConfiguration()
        {
            try
            {
                _currentLocation = await GetCurrentLocation().ConfigureAwait(false);

                // With no job description the role is cleared, and GetCurrentOpsRoleId then
                // reports the other-role code for a signed-in user.
                if (!String.IsNullOrEmpty(ManagerService?.User?.HrJobDescription))
                {
                    _currentOpsRole = await this.ManagerService.GetOpsRoleById(ManagerService?.User?.HrJobDescription);
                }
                else
                {
                    _currentOpsRole = null;
                }

                var telemetryExclusions = await ManagerService.GetAnalyticCustomEvents(ManagerService.User?.EmployeeId, _currentLocation?.LocationNumber);
                // Only distinct names are kept. A null result leaves the list null, which turns
                // exclusion off.
                _excludedKeys = telemetryExclusions?.Select(x => x.Name)?.Distinct()?.ToList();

                // Records the loaded user and location context as a debug event, so it can be
                // compared with the ids on later events.
                TrackDebugInfo(new Dictionary<string, string>
                {
                    { MessageKey, "Configuration initialized" },
                    { "CurrentLocationId", _currentLocation?.Id },
                    { "CurrentUserId", ManagerService.User?.EmployeeId },
                    { "CurrentUserHrJobDescription", ManagerService.User?.HrJobDescription },
                    { "CurrentLocationRegionId", _currentLocation?.DivisionId.ToString(CultureInfo.InvariantCulture) },
                    { "CurrentLocationBrandId", _currentLocation?.BrandId },
                    { "CurrentLocationCountryIsoCode", _currentLocation?.Address?.CountryIsoCode },
                    { "CurrentOpsRoleOpsRoleId", _currentOpsRole?.Code },
                });
            }
            catch (Exception ex)
            {
                var exceptionInfo = new Dictionary<string, string>
                {
                    { MessageKey, ex.Message },
                    { StackTraceKey, ex.StackTrace }
                };
                TrackDebugInfo(exceptionInfo);
            }
        }

        /// <summary>
        /// The exclusion check runs first and the debugger check second. Nothing, including debug
        /// info, reaches providers while a debugger is attached.
        /// </summary>
        private void TryTrackEvent(TelemetryEvent telemetryEvent)
        {
            if (ShouldIgnoreEvent(telemetryEvent.Id))
            {
                return;
            }

            if (Debugger.IsAttached)
            {
                return;
            }
            
            foreach (var provider in _telemetryProviders)
            {
                provider.TrackEvent(telemetryEvent);
            }
        }

        /// <summary>
        /// Matches the full composite id exactly, with case-sensitive default string equality.
        /// Returns false when no list is loaded.
        /// </summary>
        private bool ShouldIgnoreEvent(string eventId) => _excludedKeys?.Contains(eventId) ?? false;

        private async void HandleCenterChanged(SelectedCenterChangedEvent selectedCenterChangedEvent)
        {
            // Configuration is awaited, so _currentLocation read on the next line is the newly
            // selected centre.
            await InitializeConfiguration().ConfigureAwait(false);
            // Sends the newly selected centre's id as an action once configuration has reloaded.
            this.TrackActionEvent(new SelectCenterTelemetryAction(_currentLocation?.Id));
        }

        private void HandleAuthenticated(AuthenticatedEvent authenticatedEvent)
        {
            // Neither task is awaited: the user id push and the configuration load run on their
            // own while the login action, which records whether the login came from the local
            // cache, is started.
            this.SetLoggedUserId(ManagerService?.User?.EmployeeId).ConfigureAwait(false);
            InitializeConfiguration().ConfigureAwait(false);
            this.TrackActionEvent(new LoginSecurityTelemetryAction(authenticatedEvent.IsLocalCacheLogin));
        }

        /// <summary>
        /// Clears everything that enriches events except the session id. Exclusion is effectively
        /// off until the next configuration load fills the list again.
        /// </summary>
        private void HandleLoggedOut(UserLoggedOutEvent userLoggedOutEvent)
        {
            _excludedKeys?.Clear();
            _currentOpsRole = null;
            _currentLocation = null;
            SetLoggedUserId(null).ConfigureAwait(false);
        }

        /// <summary>
        /// Looks for a location in this order: the centre in the navigation view context, the
        /// user's home centre object, the local cache by home centre id, and finally the manager
        /// API. Any result that did not come from the API is fetched again from the API if it is
        /// missing, has DivisionId 0 or has a blank BrandId. That second lookup uses the location's
        /// own id, or the home centre id when there is no location.
        /// </summary>
        private async Task<Location> GetCurrentLocation()
        {
            var context = await this.NavigationService.GetViewContext<Location>(ContextType.Centre).ConfigureAwait(false);
            var location = context ?? ManagerService.User?.HomeCentre;
            bool isLocationFromCache = true;

            // Reached only when neither the view context nor the user supplied a location object.
            if (location == null && !string.IsNullOrWhiteSpace(ManagerService.User?.HomeCenterId))
            {
                var locationFromLocalCache = await LocalApiService.GetCentreLocation(ManagerService.User?.HomeCenterId);
                location = locationFromLocalCache;

                if (location == null)
                {
                    var locationFromApi = await ManagerService.GetCentreLocation(ManagerService.User?.HomeCenterId);
                    location = locationFromApi;
                    isLocationFromCache = false;
                }
            }

            // isLocationFromCache starts true, so results from the context or the home centre
            // object count as cached here. For example, a cached centre with DivisionId 0 is
            // replaced by the API result, even when that result is null.
            if ((isLocationFromCache && (location == null || location?.DivisionId == 0 || string.IsNullOrWhiteSpace(location?.BrandId))))
            {
                // Catch location from Api if no more related data on local storage.
                var locationFromApi = await ManagerService.GetCentreLocation(location?.Id ?? ManagerService.User?.HomeCenterId);
                location = locationFromApi;
                isLocationFromCache = false;
            }

            // The message records which source the location finally came from, followed by the
            // fields that enrich events.
            TrackDebugInfo(new Dictionary<string, string>
            {
                { MessageKey, isLocationFromCache? "Location loaded from local cache" : "Location loaded from Proton API" },
                { "CurrentLocationId", location?.Id},
                { "CurrentLocationRegionId", location?.DivisionId.ToString(CultureInfo.InvariantCulture)},
                { "CurrentLocationBrandId", location?.BrandId},
                { "CurrentLocationCountryIsoCode", location?.Address?.CountryIsoCode},
            });

            return location;
        }

        /// <summary>
        /// Returns an already completed task. Each provider is added only after its Initialize
        /// succeeds, and a throwing provider ends the loop, so it and any later providers are left
        /// out.
        /// </summary>
        private Task InitializeProviders(IEnumerable<ITelemetryProvider> providers)
        {
            try
            {
                if (_telemetryProviders == null)
                {
                    _telemetryProviders = new List<ITelemetryProvider>();
                }

                foreach (var provider in providers)
                {
                    provider.Initialize();
                    _telemetryProviders.Add(provider);
                }
            }
            catch (Exception ex)
            {
                // Ignored
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds THU_&lt;type&gt;_&lt;area&gt;_&lt;root&gt;, adding _&lt;page&gt; and _&lt;action
        /// or dialog&gt; only when those are non-empty. For example, root R, page P and action A
        /// give THU_&lt;type&gt;_&lt;area&gt;_R_P_A; with an empty page the result is
        /// THU_&lt;type&gt;_&lt;area&gt;_R_A. A null root leaves an empty segment after the area.
        /// </summary>
        private string GenerateTelemetryId(TelemetryType type, TelemetryArea area, string rootPageId, string pageId = null,
            string actionOrDialogId = null)
        {
            var areaText = area.GetDescription();
            var typeText = type.GetDescription();
            var pageIdText = string.IsNullOrEmpty(pageId) ? string.Empty : $"_{pageId}";
            var actionIdText = string.IsNullOrEmpty(actionOrDialogId) ? string.Empty : $"_{actionOrDialogId}";

            return $"THU_{typeText}_{areaText}_{rootPageId}{pageIdText}{actionIdText}";
        }

        /// <summary>
        /// Assistance and Groups both map to Other, and any category not listed maps to
        /// ServicesProactiveCare.
        /// </summary>
        private TelemetryArea MapCategoryToArea(CategoryType category)
        {
            switch (category)
            {
                case CategoryType.Assistance:
                case CategoryType.Groups:
                    return TelemetryArea.Other;
                case CategoryType.EventManagement:
                    return TelemetryArea.Collaboration;
                case CategoryType.Sessions:
                    return TelemetryArea.Education;
                case CategoryType.Microsoft:
                    return TelemetryArea.SelfService;
                case CategoryType.News:
                    return TelemetryArea.Directory;
                case CategoryType.Learning:
                    return TelemetryArea.Essentials;
                case CategoryType.SpeakUp:
                    return TelemetryArea.ImproveOurOffering;
                case CategoryType.Coaching:
                  return TelemetryArea.CollaborationCoaching;
                default:
                    return TelemetryArea.ServicesProactiveCare;
            }
        }

        /// <summary>
        /// A non-null customParentEventId replaces the parent only in the composite id;
        /// ParentEventId still carries parentEventId. Blank ids become null on the event, but in
        /// the composite id they stay as empty text.
        /// </summary>
        private async Task<TelemetryEvent> CreateTelemetryEvent(
            TelemetryArea area,
            TelemetryType type,
            string eventId,
            string parentEventId,
            string rootScreenId,
            Dictionary<string, string> customProperties = null,
            string customParentEventId = null)
        {
            var id = default(string);

            if (customParentEventId != null)
            {
                id = GenerateTelemetryId(type, area, rootScreenId, customParentEventId, eventId);
            }
            else
            {
                id = GenerateTelemetryId(type, area, rootScreenId, parentEventId, eventId);
            }

            // The only awaited step. The device idiom is requested again for every event.
            var deviceType = await _deviceInfoReader.GetIdiomType();

            // LocationNumber prefers the location's Id and falls back to its LocationNumber.
            // RegionId is the invariant-culture text of DivisionId, or null when no location is
            // loaded.
            var telemetryEvent = new TelemetryEvent
            {
                Id = id,
                Area = area,
                Type = type,
                EventId = string.IsNullOrWhiteSpace(eventId) ? null : eventId,
                ParentEventId = string.IsNullOrWhiteSpace(parentEventId) ? null : parentEventId,
                RootScreenId = string.IsNullOrWhiteSpace(rootScreenId) ? null : rootScreenId,
                CustomProperties = customProperties,
                DeviceType = deviceType,
                DevicePlatform = _deviceInfoReader.DevicePlatform,
                PlatformVersion = _deviceInfoReader.PlatformVersion,
                AppVersion = _appVersionHelper.Version,
                UserId = ManagerService.User?.EmployeeId,
                OpsRoleId = this.GetCurrentOpsRoleId(),
                RegionId = _currentLocation?.DivisionId.ToString(CultureInfo.InvariantCulture),
                LocationNumber = _currentLocation?.Id ?? _currentLocation?.LocationNumber,
                CountryIsoCode = _currentLocation?.Address?.CountryIsoCode,
                BrandId = _currentLocation?.BrandId,
                Date = DateTime.UtcNow,
                AppId = TelemetryApplication.FWPOsTeamMobile,
                SessionId = _sessionId
            };

            return telemetryEvent;
        }
        
        /// <summary>
        /// Returns the loaded role code if there is one, otherwise the other-role code when a user
        /// is signed in, otherwise null.
        /// </summary>
        private string GetCurrentOpsRoleId()
        {
            if (_currentOpsRole?.Code != null)
            {
                return _currentOpsRole.Code;
            }
            else if (ManagerService.User != null)
            {
                return OtherOpsRoleId;
            }

            return null;
        }
    }
}
