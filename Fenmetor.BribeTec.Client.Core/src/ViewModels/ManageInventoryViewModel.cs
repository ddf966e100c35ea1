/*
 * Shows a screen whose title, steps and link values come from rule-engine metadata, and lets the
 * user open those links or go back. InitializeAsync overrides the base class hook and copies each
 * metadata property into a bindable property. SetProperty raises change notifications so the view
 * updates. The three link commands read the CurrentValue of those properties and pass it to the
 * device helper as a URL. Two of them record a telemetry action first. Arriving at the page runs
 * the base handling and then loads the cached context for the current category.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    /// <summary>
    /// The generic argument ties the base class to BreManageInventoryMetadata, the type that
    /// InitializeAsync receives.
    /// </summary>
    public class ManageInventoryViewModel : LogTaskBaseViewModel<BreManageInventoryMetadata>
    {
        /// <summary>
        /// This is used only to open the link values as URLs.
        /// </summary>
        private readonly IDeviceHelper _deviceHelper;
        /// <summary>
        /// These backing fields stay null until InitializeAsync assigns them from the metadata.
        /// </summary>
        private BreStringProperty _formTitle;
        private BreStringProperty _step1;
        private BreStringProperty _step2;
        private BreStringProperty _step3;
        private BreStringProperty _eLockIDLink;
        private BreStringProperty _globalInventoryEmail;
        private BreStringProperty _inventoryChangeRequestFormButton;

        public ManageInventoryViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService,
            IBreMetadataFactory breMetadataFactory,
            IDeviceHelper deviceHelper,
            IFormatSourceFactory formatSourceFactory)
            : base(
                  navigationService,
                  navigationStore,
                  managerService,
                  toastMessageHelper,
                  translator,
                  telemetryService,
                  dialogService,
                  breMetadataFactory,
                  formatSourceFactory)
        {
            // The title is translated from its resource key once, here in the constructor.
            Title = Translator.Translate("ManageInventory");

            _deviceHelper = deviceHelper;

            // All four commands are created in the constructor, so their get-only properties are
            // never null when the view binds to them.
            OpenMailCommand = new AsyncCommand(ExecuteOpenMailCommand);
            OpenELinkCommand = new AsyncCommand(ExecuteOpenELinkCommand);
            OpenICRFormCommand = new AsyncCommand(ExecuteOpenIcrFormCommand);
            CloseCommand = new AsyncCommand(ExecuteCloseCommand);
        }

        public AsyncCommand OpenMailCommand { get; }

        public AsyncCommand OpenELinkCommand { get; }

        public AsyncCommand OpenICRFormCommand { get; }

        public AsyncCommand CloseCommand { get; }

        /// <summary>
        /// Neither a file-upload event id nor a task event id is given, so only the root id below
        /// identifies this screen's telemetry.
        /// </summary>
        public override TelemetryEventId FileUploadTelemetryId => TelemetryEventId.None;

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.None;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ManageInventory;

        /// <summary>
        /// Each setter goes through SetProperty, so assigning a new metadata object notifies any
        /// bound control.
        /// </summary>
        public BreStringProperty FormTitle
        {
            get
            {
                return _formTitle;
            }

            set
            {
                SetProperty(ref _formTitle, value);
            }
        }

        public BreStringProperty Step1
        {
            get
            {
                return _step1;
            }

            set
            {
                SetProperty(ref _step1, value);
            }
        }

        public BreStringProperty Step2
        {
            get
            {
                return _step2;
            }

            set
            {
                SetProperty(ref _step2, value);
            }
        }

        public BreStringProperty Step3
        {
            get
            {
                return _step3;
            }

            set
            {
                SetProperty(ref _step3, value);
            }
        }

        public BreStringProperty ELockIDLink
        {
            get
            {
                return _eLockIDLink;
            }

            set
            {
                SetProperty(ref _eLockIDLink, value);
            }
        }

        public BreStringProperty GlobalInventoryEmail
        {
            get
            {
                return _globalInventoryEmail;
            }

            set
            {
                SetProperty(ref _globalInventoryEmail, value);
            }
        }

        public BreStringProperty InventoryChangeRequestFormButton
        {
            get
            {
                return _inventoryChangeRequestFormButton;
            }

            set
            {
                SetProperty(ref _inventoryChangeRequestFormButton, value);
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // The base handling runs first, so its state, including Category, is ready before the
            // context is fetched. Because of ConfigureAwait(false), the Context assignment may run
            // off the calling thread.
            await base.OnNavigatedToAsync(navigationParameters);

            Context = await GetCachedContext(Category).ConfigureAwait(false);
        }

        protected override async Task InitializeAsync(BreManageInventoryMetadata breMetadata)
        {
            // Busy is raised before the copy and cleared after it, so the view can show progress
            // while the values are set.
            await SetIsBusy(true).ConfigureAwait(false);

            // Each property receives the metadata's own object as is, with no copy, so the view
            // shows whatever CurrentValue that object holds.
            FormTitle = breMetadata.Title;
            Step1 = breMetadata.Step1;
            Step2 = breMetadata.Step2;
            Step3 = breMetadata.Step3;
            ELockIDLink = breMetadata.ELockIDLink;
            GlobalInventoryEmail = breMetadata.GlobalInventoryEmail;
            InventoryChangeRequestFormButton = breMetadata.InventoryChangeRequestFormButton;

            await SetIsBusy(false).ConfigureAwait(false);
        }

        private async Task ExecuteOpenMailCommand()
        {
            // The e-mail value goes straight to the device helper as a URL, with no telemetry,
            // unlike the two other link commands.
            await _deviceHelper.OpenUrl(GlobalInventoryEmail.CurrentValue).ConfigureAwait(false);
        }

        private async Task ExecuteOpenELinkCommand()
        {
            // The telemetry action is recorded before the link opens, so the event is logged even
            // if opening then fails.
            TelemetryService.TrackActionEvent(new LaunchELockInfoTelemetryAction(ELockIDLink.CurrentValue));
            await _deviceHelper.OpenUrl(ELockIDLink.CurrentValue).ConfigureAwait(false);
        }

        private async Task ExecuteOpenIcrFormCommand()
        {
            // This follows the same order as the lock-link command: telemetry first, then open the
            // same CurrentValue.
            TelemetryService.TrackActionEvent(new LaunchIcrFormTelemetryAction(InventoryChangeRequestFormButton.CurrentValue));
            await _deviceHelper.OpenUrl(InventoryChangeRequestFormButton.CurrentValue).ConfigureAwait(false);
        }

        private async Task ExecuteCloseCommand()
        {
            try
            {
                // This navigates back to CategoryViewModel. Any exception is sent to
                // Telemetry.TrackError instead of being rethrown, so the command's task does not
                // fault.
                await NavigationService.NavigateBackToAsync<CategoryViewModel>().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
            }
        }
    }
}
