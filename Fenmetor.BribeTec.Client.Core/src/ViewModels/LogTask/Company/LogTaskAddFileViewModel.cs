using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company
{
    /// <summary>
    /// File step shared by the company log tasks. The task page passes its title, telemetry ids,
    /// whether a file is mandatory, an optional description and an "onCompleted" callback; on
    /// Continue the chosen file is handed back under "uploadedDocument" and the task page shows
    /// its confirmation. While the task is being submitted this page is on top, so it carries the
    /// busy state (ISetMeBusy).
    /// </summary>
    public class LogTaskAddFileViewModel : BaseViewModel, ISetMeBusy
    {
        private FileFieldMetaData _document;
        private string _description;
        private bool _isFileUploadMandatory;
        private TelemetryEventId _telemetryEventId;
        private Action<INavigationParameters> _onCompleted;

        public LogTaskAddFileViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            ITelemetryService telemetryService,
            IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            Title = Translator.Translate("AddDocumentTitle");
            Category = CategoryType.Company;
            _document = new FileFieldMetaData() { FieldType = UIFieldTypes.FileUpload };
            ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync, () => CanExecuteContinue);
        }

        public AsyncCommand ContinueCommand { get; }

        public override TelemetryEventId TelemetryEventId => _telemetryEventId;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.LogTask;

        public FileFieldMetaData Document
        {
            get => _document;
            set => SetProperty(ref _document, value);
        }

        /// <summary>
        /// What the file should contain, when the task asks for a particular document.
        /// </summary>
        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        /// <summary>
        /// A mandatory file must be picked before Continue; an optional one may be skipped.
        /// </summary>
        private bool CanExecuteContinue =>
            !IsBusy && (!_isFileUploadMandatory || !string.IsNullOrEmpty(Document?.FileValue?.Value?.SingleFile?.FileName));

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            if (navigationParameters.TryGetValue("title", out string title) && !string.IsNullOrEmpty(title))
            {
                Title = title;
            }

            if (navigationParameters.TryGetValue("fileUploadTelemetryEventId", out TelemetryEventId fileUploadTelemetryEventId))
            {
                _telemetryEventId = fileUploadTelemetryEventId;
            }

            if (navigationParameters.TryGetValue("isFileUploadMandatory", out bool isFileUploadMandatory))
            {
                _isFileUploadMandatory = isFileUploadMandatory;
                Document.Required = isFileUploadMandatory;
            }

            if (navigationParameters.TryGetValue("description", out string description))
            {
                Description = description;
            }

            Document.Description = string.IsNullOrEmpty(Description) ? Title : Description;

            if (navigationParameters.TryGetValue("onCompleted", out Action<INavigationParameters> onCompleted))
            {
                _onCompleted = onCompleted;
            }

            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);
            Device.BeginInvokeOnMainThread(() => ContinueCommand.ChangeCanExecute());
        }

        public Task SetMeBusy(bool busy) => SetIsBusy(busy);

        protected override Task SetIsBusy(bool busy)
        {
            return base.SetIsBusy(busy).ContinueWith(task => Device.BeginInvokeOnMainThread(() => ContinueCommand?.ChangeCanExecute()));
        }

        private Task ExecuteContinueCommandAsync()
        {
            // A mandatory file is checked again here, because the picker does not always raise a
            // change that re-evaluates the command.
            if (_isFileUploadMandatory && !(Document?.FileValue?.Validate() ?? false))
            {
                return DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("FileRequiredMessage"), Translator.Translate("Ok"));
            }

            var parameters = new NavigationParameters
            {
                { "uploadedDocument", Document }
            };

            _onCompleted?.Invoke(parameters);
            return Task.CompletedTask;
        }
    }
}
