/*
 * Serves as the base view model for log-task screens. On navigation it loads the cached company
 * context and picks a business-rule metadata type from the navigation item's title. It then
 * fetches that rule template from the API service and passes the built metadata to the subclass
 * through InitializeAsync. Continue opens a file-upload page whose completion callback stores the
 * returned document and shows a confirmation dialog. That dialog's submit runs
 * ExecuteSubmitCommandAsync, and busy state re-evaluates both commands.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.BreMetadata;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.LogTask;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask
{
    /// <summary>
    /// T is the metadata type the concrete screen expects. The navigation title must resolve to a
    /// metadata type assignable to T.
    /// </summary>
    public abstract class LogTaskBaseViewModel<T> : BaseViewModel
        where T : BreMetadataBase
    {
        private readonly IBreMetadataFactory _breMetadataFactory;
        private ValidatableBreProperty<BreStringFieldProperty, string> _description;

        /// <summary>
        /// Created once in the constructor and reused for every confirmation, so its title and
        /// submit command are set only there.
        /// </summary>
        public readonly ConfirmationDialogWithDescriptionViewModel _confirmationDialog;

        protected readonly IFormatSource _dateTimeFormatSource;
        /// <summary>
        /// Assigned by the upload page's completion callback through TryGetValue on
        /// "uploadedDocument"; nothing in this class reads it afterwards.
        /// </summary>
        protected FileFieldMetaData _document;

        /// <summary>
        /// Passed to the upload page as "isFileUploadMandatory", together with
        /// _fileUploadDescription as "description", each time Continue runs.
        /// </summary>
        protected bool _isFileUploadMandatory;
        protected string _fileUploadDescription;

        public abstract TelemetryEventId FileUploadTelemetryId { get; }

        protected LogTaskBaseViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            Fenmetor.BribeTec.Common.Services.IApiService managerService, 
            IToastMessageHelper toastMessageHelper, 
            ITranslator translator,
            ITelemetryService telemetryService, 
            IDialogService dialogService,
            IBreMetadataFactory breMetadataFactory,
            IFormatSourceFactory formatSourceFactory) 
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
		{
            _breMetadataFactory = breMetadataFactory;
            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();

            // The predicate is re-read whenever ChangeCanExecute is raised, which happens when
            // Description changes and after every SetIsBusy.
            ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync, () => CanExecuteContinue);

            _confirmationDialog = new ConfirmationDialogWithDescriptionViewModel(NavigationService);
            _confirmationDialog.Title = Translator.Translate("PleaseConfirmTitle");
            // The predicate disables submitting while IsBusy is true.
            _confirmationDialog.SubmitCommand = new AsyncCommand(async () => { await ExecuteSubmitCommandAsync().ConfigureAwait(false); },
                                                                 () => !IsBusy);
		}
        
		public AsyncCommand ContinueCommand { get; }

        public override TelemetryEventId TelemetryEventId { get; }
        public override TelemetryRootEventId TelemetryRootEventId { get; }

        public ValidatableBreProperty<BreStringFieldProperty, string> Description
        {
            get { return _description; }
            set
            {
                // SetProperty reports true only when the value actually changed, so Continue is
                // refreshed only then; subclasses whose CanExecuteContinue depends on Description
                // rely on this.
                if (SetProperty(ref _description, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }

            }
        }

        /// <summary>
        /// By default Continue is always allowed; subclasses override this to add validation.
        /// </summary>
        protected virtual bool CanExecuteContinue => true;

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // The context must be loaded first because GetBusinessRules sends its location number
            // and selected account id.
            Context = await GetCachedContext(CategoryType.Company).ConfigureAwait(false);

            // If the parameter is missing or the title matches no case, no rules are fetched and
            // InitializeAsync is never called.
            if (navigationParameters.TryGetValue("navigationItem", out NavigationItem navigationItem))
            {
                switch (navigationItem.Title)
                {
                    case "PaymentAllocation":
                        await GetBusinessRules<BrePaymentAllocationMetadata>(LogTaskAction.CompanyLogTaskPaymentAllocation).ConfigureAwait(false);
                        break;
                    case "RequestRetainerTransfer":
                        await GetBusinessRules<BreRequestRetainerTransferMetadata>(LogTaskAction.CompanyLogTaskRequestRetainerTransfer).ConfigureAwait(false);
                        break;
                    case "NumberOfOccupants":
                        await GetBusinessRules<BreNumberOfOccupantsMetadata>(LogTaskAction.CompanyLogTaskNumberOfOccupants).ConfigureAwait(false);
                        break;
                    case "BookingCorrection":
                        await GetBusinessRules<BreBookingCorrectionMetadata>(LogTaskAction.CompanyLogTaskBookingCorrection).ConfigureAwait(false);
                        break;
                    case "SetUpTaxExemptions":
                        await GetBusinessRules<BreSetupTaxExemptionsMetadata>(LogTaskAction.CompanyLogTaskSetupTaxExemption).ConfigureAwait(false);
                        break;
                    case "ManageInventory":
                        await GetBusinessRules<BreManageInventoryMetadata>(LogTaskAction.CenterManageInventory).ConfigureAwait(false);
                        break;
                }
            }
        }

        protected async Task ExecuteContinueCommandAsync()
        {
            // Handed to the upload page as "onCompleted" and called with that page's result
            // parameters. For example, a result holding "uploadedDocument" stores it and then
            // opens the confirmation dialog.
            void ExecuteContinueWithFileCommand(INavigationParameters parameters)
            {
                parameters.TryGetValue("uploadedDocument", out _document);
                NavigationService.TryDisplayDialogWithContent<ConfirmationDialogWithDescriptionViewModel>("thl-warning",
                                                                                                          Translator.Translate("LblConfirm"),
                                                                                                          _confirmationDialog);
            }

            var navigationParameters = new NavigationParameters
            {
                { "onCompleted", (Action<INavigationParameters>) ExecuteContinueWithFileCommand },
                { "title", Title },
                { "fileUploadTelemetryEventId", FileUploadTelemetryId },
                { "telemetryEventId", TelemetryEventId },
                { "isFileUploadMandatory", _isFileUploadMandatory },
                { "description", _fileUploadDescription }
            };

            await NavigationService.NavigateAsync<LogTaskAddFileViewModel>(navigationParameters)
                                   .ConfigureAwait(false);
        }

        /// <summary>
        /// Completes immediately without sending anything; subclasses override this to submit the
        /// task.
        /// </summary>
        protected virtual Task ExecuteSubmitCommandAsync()
        {
            return Task.FromResult(true);
        }

        protected override Task SetIsBusy(bool busy)
		{
			// ContinueWith may run off the UI thread, so raising CanExecuteChanged is moved to the
			// main thread where bound controls listen.
			return base.SetIsBusy(busy).ContinueWith((task) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
                    ContinueCommand?.ChangeCanExecute();
				});
			});
		}


        protected abstract Task InitializeAsync(T breMetadata);

        private async Task GetBusinessRules<TBreMetadata>(LogTaskAction logTaskAction)
            where TBreMetadata : BreMetadataBase
        {
            // Busy covers only the API request and is cleared before any dialog appears.
            await SetIsBusy(true);
            // Null-conditional access sends null for the location and account when no context or
            // account was loaded.
            var breTemplateDto = await ManagerService.GetLogTaskBusinessRules(logTaskAction,
                                                                              Context?.LocationNumber,
                                                                              Context?.SelectedAccount?.Id)
                                                     .ConfigureAwait(false);
            await SetIsBusy(false);

            // A null template shows an error message and leaves the screen uninitialized.
            if (breTemplateDto == null)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                                                   Translator.Translate("NoBusinessRulesMessage"),
                                                   Translator.Translate("Ok"))
                                   .ConfigureAwait(false);

                return;
            }

            var breMetadata = _breMetadataFactory.CreateMetadata<TBreMetadata>(breTemplateDto);
            // The cast through object lets a TBreMetadata be passed as T. If the two are unrelated
            // types, this throws InvalidCastException at runtime.
            await InitializeAsync((T)(object) breMetadata).ConfigureAwait(false);
        }
    }
}
