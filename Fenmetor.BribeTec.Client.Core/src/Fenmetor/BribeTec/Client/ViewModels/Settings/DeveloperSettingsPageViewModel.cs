/*
 * Shows two developer switches and saves each one to the settings store as soon as it changes. The
 * constructor reads the stored values, using false when nothing is stored, straight into the
 * backing fields. Setters write to storage only when SetProperty reports a real change, so the
 * bound switches and the stored values stay in step without redundant writes.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;

namespace Fenmetor.BribeTec.Client.ViewModels.Settings
{
    /// <summary>
    /// DeveloperSettingsPageViewModel.
    /// </summary>
    public class DeveloperSettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Storage keys for the two flags; renaming them leaves earlier stored values unread, so
        /// both switches would read false again.
        /// </summary>
        private const string ShouldBypassAuthorizationKey = "ShouldBypassAuthorization";
        private const string ShouldBypassCountryKey = "ShouldBypassCountry";
        private readonly ISettingsService _settingsService;
        private bool _shouldBypassAuthorization;
        private bool _shouldBypassCountry;

        public DeveloperSettingsPageViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService apiManagerService,
            IToastMessageHelper toastMessageHelper,
            ISettingsService settingsService,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, apiManagerService, toastMessageHelper, null, telemetryService, dialogService)
        {
            // A literal title that is not translated; the base constructor receives null for the
            // translator.
            Title = "Developer settings";
            _settingsService = settingsService;
            // Assigning the fields directly rather than through the properties means loading
            // raises no change notifications and writes nothing back to storage.
            _shouldBypassAuthorization = _settingsService.GetValue(ShouldBypassAuthorizationKey, false);
            _shouldBypassCountry = _settingsService.GetValue(ShouldBypassCountryKey, false);
        }

        /// <inheritdoc/>
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;

        /// <inheritdoc/>
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.DeveloperSettings;

        public bool ShouldBypassAuthorization
        {
            get
            {
                return _shouldBypassAuthorization;
            }

            set
            {
                if (SetProperty(ref _shouldBypassAuthorization, value))
                {
                    // The value is saved only when it differs from the current one, so setting the
                    // same value again writes nothing.
                    _settingsService.AddOrUpdateValue(ShouldBypassAuthorizationKey, value);
                }
            }
        }

        public bool ShouldBypassCountry
        {
            get
            {
                return _shouldBypassCountry;
            }

            set
            {
                if (SetProperty(ref _shouldBypassCountry, value))
                {
                    // Uses the same write-on-change rule as ShouldBypassAuthorization, under its
                    // own key.
                    _settingsService.AddOrUpdateValue(ShouldBypassCountryKey, value);
                }
            }
        }
    }
}
