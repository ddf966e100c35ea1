using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.Services
{
    /// <summary>
    /// Handles the user activity tracking logic.
    /// </summary>
    public abstract class UserActivityTrackerBase
    {
        /// <summary>
        /// The stored UTC expiry lets ContinueTrackingUserActivity resume the countdown instead of
        /// restarting it.
        /// </summary>
        private const string SharedDeviceSessionExpirationDateTimeKey = "SharedDeviceSessionExpirationDateTime";

        private readonly ISettingsService _settingsService;
        private readonly IDeviceTypeService _deviceTypeService;
        private readonly INavigationService _navigationService;
        private readonly IConfiguration _configuration;

        private CancellationTokenSource _cts;
        /// <summary>
        /// Five minutes is used when "shareddevices.timeout_minutes" is missing or cannot be
        /// parsed.
        /// </summary>
        private double _configuredInactivityThresholdMinutes = 5;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserActivityTrackerBase"/> class.
        /// </summary>
        /// <param name="settingsService">An instance of <see cref="ISettingsService"/> used to store user activity threshold expiration.</param>
        /// <param name="deviceTypeService">An instance of <see cref="IDeviceTypeService"/>.</param>
        /// <param name="configuration">An instance of <see cref="IConfiguration"/>.</param>
        /// <param name="navigationService">An instance of <see cref="INavigationService"/>.</param>
        public UserActivityTrackerBase(ISettingsService settingsService, IDeviceTypeService deviceTypeService, IConfiguration configuration, INavigationService navigationService)
        {
            _settingsService = settingsService;
            _deviceTypeService = deviceTypeService;
            _configuration = configuration;
            _navigationService = navigationService;

            ResolveInactivityThreshold();
        }

        /// <summary>
        /// Gets the <see cref="IAuthorizationService"/> instance.
        /// </summary>
        public IAuthorizationService AuthorizationService { get; set; }

        /// <summary>
        /// Gets a value indicating whether we are currently tracking user activity or not.
        /// </summary>
        public bool IsTrackingUserActivity { get; private set; }

        /// <summary>
        /// Gets a value indicating whether user activity can be tracked or not.
        /// </summary>
        /// <remarks>
        /// User activity is only tracked for <see cref="DeviceType.Shared"/>.
        /// </remarks>
        public bool ShouldTrackUserActivity => _deviceTypeService.CurrentDeviceType == DeviceType.Shared && !IsTrackingUserActivity;

        /// <summary>
        /// Gets the <see cref="TimeSpan"/> instance used as the inactivity threshold.
        /// </summary>
        protected TimeSpan InactivityThreshold
        {
            get
            {
                return TimeSpan.FromMinutes(_configuredInactivityThresholdMinutes);
            }
        }

        /// <summary>
        /// Initiates user input tracking.
        /// </summary>
        public void StartTrackingUserActivity()
        {
            // Cancelling the previous token first ensures only the newest timer can end the
            // session.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            // Fire-and-forget; all exceptions are swallowed inside the scheduled task.
            ScheduleForceEndSharedDeviceSession(InactivityThreshold, _cts.Token).ConfigureAwait(false);
            StartTrackingUserInput();

            IsTrackingUserActivity = true;
        }

        /// <summary>
        /// Continues tracking of user input using the current configured user inactivity threshold.
        /// </summary>
        public void ContinueTrackingUserActivity()
        {
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            // If the stored expiry has already passed, the delay is zero and the session ends
            // almost at once.
            ScheduleForceEndSharedDeviceSession(GetRemainingTime(), _cts.Token).ConfigureAwait(false);
            StartTrackingUserInput();

            IsTrackingUserActivity = true;
        }

        /// <summary>
        /// Stops tracking user activity and input.
        /// </summary>
        public void StopTrackingUserActivity()
        {
            // Input tracking stops before the timer is cancelled, so no later input can schedule a
            // new timer.
            StopTrackingUserInput();
            _cts?.Cancel();

            IsTrackingUserActivity = false;
        }

        /// <summary>
        /// Initiates user input tracking.
        /// </summary>
        public abstract void StartTrackingUserInput();

        /// <summary>
        /// Stops tracking user input.
        /// </summary>
        public abstract void StopTrackingUserInput();

        /// <summary>
        /// Resets the user activity timer.
        /// </summary>
        /// <remarks>
        /// Only to be used for platform-specific behavior on tracking user interactions.
        /// </remarks>
        protected void OnUserActivityDetected(object sender, EventArgs e)
        {
            // Every input restarts the full threshold. With 5 minutes, input at 12:03 moves the
            // expiry to 12:08.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();

            ScheduleForceEndSharedDeviceSession(InactivityThreshold, _cts.Token).ConfigureAwait(false);
        }

        private async Task ScheduleForceEndSharedDeviceSession(TimeSpan delay, CancellationToken cancellationToken)
        {
            try
            {
                var newExpirationDateTime = DateTime.UtcNow.Add(delay);
                // The expiry is persisted before waiting, so it survives the app being suspended
                // during the delay.
                _settingsService.AddOrUpdateValue(SharedDeviceSessionExpirationDateTimeKey, newExpirationDateTime);

                await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                // Checked again after the delay in case cancellation came just as the delay
                // completed.
                if (!cancellationToken.IsCancellationRequested)
                {
                    await ForceEndSharedDeviceSession().ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException)
            {
                // Do nothing.
            }
            catch (Exception)
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// AuthorizationService must be assigned before any timer fires. The order is: log out,
        /// close any open dialog, then return to the startup page.
        /// </summary>
        private async Task ForceEndSharedDeviceSession()
        {
            await AuthorizationService.LogOut().ConfigureAwait(false);

            await _navigationService.PopDialog().ConfigureAwait(false);

            await _navigationService.ReplaceMainPageAsync<StartupViewModel>().ConfigureAwait(false);
        }

        private void ResolveInactivityThreshold()
        {
            try
            {
                // double.Parse uses the invariant culture and accepts fractions, so "2.5" gives 2.5
                // minutes.
                _configuredInactivityThresholdMinutes = double.Parse(_configuration.GetString("shareddevices.timeout_minutes"), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Keep the default threshold.
            }
        }

        private TimeSpan GetRemainingTime()
        {
            var expirationDateTime = _settingsService.GetValue(SharedDeviceSessionExpirationDateTimeKey, DateTime.MinValue);

            // A missing key gives DateTime.MinValue, which makes this difference negative, so it
            // is clamped to zero.
            var remainingTime = expirationDateTime - DateTime.UtcNow;
            if (remainingTime < TimeSpan.Zero)
            {
                remainingTime = TimeSpan.Zero;
            }

            return remainingTime;
        }
    }
}
