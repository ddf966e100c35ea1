/*
 * Shows a list of memberships handed over by navigation, together with the customer and centre
 * contexts read from cache. AnyMemberships is derived from the list and is raised whenever the
 * list is replaced, so bindings that depend on it refresh too.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Helpers;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge
{
    public class BusinessLoungeMembershipDetailsViewModel : BaseViewModel
    {
        #region Fields

        private ObservableCollection<Membership> _memberships;
        private NavigationItem _centerContext;
        
        #endregion

        #region Constructors

        public BusinessLoungeMembershipDetailsViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            IDialogService dialogService,
            ITranslator translatorService,
            ITelemetryService telemetryService)
            : base(navigationService,
                navigationStore,
                managerService,
                toastMessageHelper,
                translatorService,
                telemetryService,
                dialogService)
        {
            Title = Translator.Translate("MembershipTitle");
            // Fixes this screen's category to the centre context.
            Category = CategoryType.CenterContext;
        }

        #endregion

        #region Overrides

        public override Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryEventId TelemetryEventId => TelemetryEventId.BusinessLoungeMembershipDetails;

        public override Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.Home;

        #endregion

        #region Properties

        public ObservableCollection<Membership> Memberships
        {
            get => _memberships;
            set
            {
                // AnyMemberships has no field of its own, so its change must be announced each
                // time the list is set.
                SetProperty(ref _memberships, value);
                OnPropertyChanged(nameof(AnyMemberships));
            }
        }

        public NavigationItem CenterContext
        {
            get => _centerContext;
            set => SetProperty(ref _centerContext, value);
        }

        /// <summary>
        /// False for both a null list and an empty list.
        /// </summary>
        public bool AnyMemberships => Memberships?.Any() == true;
        #endregion

        #region Methods

        /// <summary>
        /// Loads the cached Customer context, then the Centre context, before reading the
        /// parameters. When "memberships" is absent, the current list is left unchanged.
        /// </summary>
        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            Context = await GetCachedContext(CategoryType.Customer)
                .ConfigureAwait(false);

            CenterContext = await GetCachedContext(CategoryType.Centre)
                .ConfigureAwait(false);

            if (navigationParameters.TryGetValue<ObservableCollection<Membership>>("memberships", out var memberships))
            {
                // Copies the passed collection, so later changes to the caller's collection do not
                // show here; a null value clears the list.
                Memberships = memberships?.ToObservableCollection();
            }
        }
        #endregion
    }
}
