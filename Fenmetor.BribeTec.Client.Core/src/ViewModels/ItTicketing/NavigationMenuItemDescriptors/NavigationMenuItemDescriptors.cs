/*
 * Descriptors for an IT help menu, each pairing a numeric menu item Id with a telemetry root event
 * and a navigation target. The Personal, Customer and Center help-desk descriptors open
 * NavigationItemViewModel and report TelemetryRootEventId.ItHelp. The six leaf descriptors inherit
 * BaseItHelpNavigationItemDescriptor, open WorkflowSelectionViewModel and report no root event,
 * and differ only in their Id. Every descriptor that builds its parameters itself passes the
 * selected NavigationItem under the key "navigationItem".
 */
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Navigation.Descriptors;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System.Threading.Tasks;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing.NavigationMenuItemDescriptors
{
    /// <summary>
    /// Shared base for the submit-request and report-issue leaves, so their navigation and
    /// telemetry are written once and each subclass only has to supply an Id.
    /// </summary>
    public class BaseItHelpNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public BaseItHelpNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService) : base(navigationService, managerService, translator, dialogService)
        {
        }

        /// <summary>
        /// A get-only auto property with no initializer, so it reads 0 on this class itself; every
        /// subclass below overrides it with its own value.
        /// </summary>
        public override int Id { get; }

        /// <summary>
        /// Subclasses inherit this, so selecting any leaf item reports TelemetryRootEventId.None
        /// rather than ItHelp.
        /// </summary>
        public override TelemetryRootEventId TelemetryRootEventId { get => TelemetryRootEventId.None; }

        /// <summary>
        /// Leaf items go to workflow selection instead of a further item list, carrying the chosen
        /// item as the single parameter.
        /// </summary>
        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            var navigationParameters = new NavigationParameters { { "navigationItem", navigationItem } };

            // With ConfigureAwait(false) the rest of this method may resume off the calling
            // context, so any code added after the await should not touch UI state.
            await _navigationService.NavigateAsync<WorkflowSelectionViewModel>(navigationParameters).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    public class PersonalItHelpDeskNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public PersonalItHelpDeskNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService) : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 403;

        /// <summary>
        /// Tags navigation from this entry with the ItHelp root event, as the Customer and Center
        /// help desks do.
        /// </summary>
        public override TelemetryRootEventId TelemetryRootEventId { get => TelemetryRootEventId.ItHelp; }

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            var navigationParameters = new NavigationParameters { { "navigationItem", navigationItem } };

            // Passes the item to NavigationItemViewModel directly, the same as the Center
            // descriptor.
            await _navigationService.NavigateAsync<NavigationItemViewModel>(navigationParameters).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    public class CustomerItHelpDeskNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public CustomerItHelpDeskNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService) : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 105;

        public override TelemetryRootEventId TelemetryRootEventId { get => TelemetryRootEventId.ItHelp; }

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Unlike the Personal and Center descriptors, this delegates to the base class's
            // generic overload with false rather than building NavigationParameters itself, so its
            // behaviour follows that overload.
            await NavigateOnItemSelected<NavigationItemViewModel>(navigationItem, false).ConfigureAwait(false);
        }
    }

    public class CenterItHelpDeskNavigationItemDescriptor : BaseNavigationItemDescriptor
    {
        public CenterItHelpDeskNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService) : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 8;

        public override TelemetryRootEventId TelemetryRootEventId { get => TelemetryRootEventId.ItHelp; }

        public override async Task NavigateOnItemSelected(NavigationItem navigationItem)
        {
            // Uses the same parameter key as the other descriptors.
            var navigationParameters = new NavigationParameters { { "navigationItem", navigationItem } };

            await _navigationService.NavigateAsync<NavigationItemViewModel>(navigationParameters).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    /// <summary>
    /// Inherits navigation to WorkflowSelectionViewModel and the None telemetry event; only the Id
    /// is its own.
    /// </summary>
    public class PersonalSubmitRequestNavigationItemDescriptor : BaseItHelpNavigationItemDescriptor
    {
        public PersonalSubmitRequestNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService) : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 40101;
    }

    /// <summary>
    /// Same behaviour as the submit-request leaf above; the Id alone tells the two entries apart.
    /// </summary>
    public class PersonalReportIssueNavigationItemDescriptor : BaseItHelpNavigationItemDescriptor
    {
        public PersonalReportIssueNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService) : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 40102;
    }

    /// <summary>
    /// Company leaf; it takes the inherited workflow navigation rather than the Customer help
    /// desk's generic overload.
    /// </summary>
    public class CompanySubmitRequestNavigationItemDescriptor : BaseItHelpNavigationItemDescriptor
    {
        public CompanySubmitRequestNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService) : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 10501;
    }

    /// <summary>
    /// Adds nothing beyond its Id, like the other leaves.
    /// </summary>
    public class CompanyReportIssueNavigationItemDescriptor : BaseItHelpNavigationItemDescriptor
    {
        public CompanyReportIssueNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService) : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 10502;
    }

    /// <summary>
    /// Center leaf; it inherits the None telemetry event even though the Center help-desk entry
    /// reports ItHelp.
    /// </summary>
    public class CenterSubmitRequestNavigationItemDescriptor : BaseItHelpNavigationItemDescriptor
    {
        public CenterSubmitRequestNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService) : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 1001;
    }

    /// <summary>
    /// The last of the six leaves; adding another such menu entry means one more subclass of
    /// BaseItHelpNavigationItemDescriptor that overrides Id.
    /// </summary>
    public class CenterReportIssueNavigationItemDescriptor : BaseItHelpNavigationItemDescriptor
    {
        public CenterReportIssueNavigationItemDescriptor(INavigationService navigationService, IApiService managerService, ITranslator translator, IDialogService dialogService) : base(navigationService, managerService, translator, dialogService)
        {
        }

        public override int Id => 1002;
    }
}
