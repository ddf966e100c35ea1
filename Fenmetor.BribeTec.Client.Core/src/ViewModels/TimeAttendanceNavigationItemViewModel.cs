/*
 * Loads the date the signed-in user's time-off entitlements were last changed and exposes it,
 * formatted, for a navigation item. On navigation it asks the manager service for entitlements and
 * races that request against a cancellation token that navigating away trips. It picks the later
 * of the first entitlement's create date and the newest edit date. It then formats that date in
 * local time with the shared date-time format. Once a date has been shown, later navigations
 * return at once and do not reload it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.NavigationMenuItemDescriptors.Personal;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Util.FormatSource;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class TimeAttendanceNavigationItemViewModel : NavigationItemViewModel
    {
        /// <summary>
        /// Date-time format source resolved once in the constructor and used to render
        /// LastDataUpdate.
        /// </summary>
        private readonly IFormatSource _dateTimeFormatSource;
        private string _lastDataUpdate;
        /// <summary>
        /// Set only after a date is actually shown, so a cancelled or empty load is retried on the
        /// next navigation.
        /// </summary>
        private bool _isInitializedUpdatedDate;
        /// <summary>
        /// Recreated on each loading navigation and cancelled by OnNavigatingAway to stop waiting
        /// on a slow request.
        /// </summary>
        private CancellationTokenSource _navigationCts;

        public TimeAttendanceNavigationItemViewModel(IBaseServiceProvider baseServiceProvider,
            IEnumerable<INavigationItemDescriptor> navigationItemDescriptors,
            IFormatSourceFactory formatSourceFactory)
            : base(baseServiceProvider, navigationItemDescriptors, formatSourceFactory)
        {
            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();
        }

        public bool HasEntitlementsInfo =>
            CurrentDescriptor is TimeAttendanceNavigationItemDescriptor && !string.IsNullOrEmpty(LastDataUpdate);

        public string LastDataUpdate
        {
            get => _lastDataUpdate;
            set
            {
                // HasEntitlementsInfo depends on this value, so bindings are told to re-read it
                // only when the text really changed.
                if (SetProperty(ref _lastDataUpdate, value))
                {
                    OnPropertyChanged(nameof(HasEntitlementsInfo));
                }
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // This early return also skips base.OnNavigatedToAsync on repeat visits.
            if (_isInitializedUpdatedDate)
            {
                return;
            }

            try
            {
                await base.OnNavigatedToAsync(navigationParameters);
                _navigationCts = new CancellationTokenSource();
                await SetIsBusy(true);

                var userEntitlementsTask = ManagerService.GetEntitlements(DateTime.Today, 0, 1);
                IEnumerable<EmployeeTimeOffSummary> userEntitlements = null;

                // Completes when either the request finishes or navigation is cancelled; after a
                // cancel userEntitlements stays null, so no date is set and busy is cleared in
                // finally.
                await Task.WhenAny(
                        Task.Run(async () => userEntitlements = await userEntitlementsTask),
                        new CancellationTokenTaskSource<object>(_navigationCts.Token).Task);

                var lastCreateDate = userEntitlements?.FirstOrDefault()?.CreateDate;
                var lastEditDate = userEntitlements?
                    .OrderByDescending(x => x?.EditDate.HasValue)?
                    .OrderByDescending(x => x?.EditDate)?
                    .FirstOrDefault()?.EditDate;

                // A lifted comparison of nullables is false when either side is null, so the
                // create date wins then; e.g. edit 10:00 and create 09:00 give 10:00.
                var lastUpdatedDate = lastEditDate > lastCreateDate ? lastEditDate : lastCreateDate;

                if (lastUpdatedDate.HasValue)
                {
                    LastDataUpdate = lastUpdatedDate.Value.ToLocalTime()
                        .ToString(_dateTimeFormatSource?.GetFormat(DateTimeFormats.DateAndTimeAmPm));
                    _isInitializedUpdatedDate = true;
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false);
            }
        }

        public override Task<bool> OnNavigatingAway()
        {
            // Completes the cancellation task raced in OnNavigatedToAsync so a pending load stops
            // waiting.
            _navigationCts?.Cancel();
            return base.OnNavigatingAway();
        }
    }
}
