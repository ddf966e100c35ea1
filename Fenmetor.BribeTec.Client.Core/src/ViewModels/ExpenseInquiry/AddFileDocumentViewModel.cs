/*
 * Attaches files to an expense inquiry in progress. The view model owns one file-upload field and
 * receives the shared ExpenseInquiryContext through navigation parameters. On Continue it stores
 * the field in that context and navigates to ExpenseInquiryConfirmationViewModel with the same
 * context. ContinueCommand is enabled only while the field holds at least one file.
 * OnNavigatingToAsync has to have delivered a context before Continue runs, because
 * ExecuteContinueAsync writes into it without a check.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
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


namespace Fenmetor.BribeTec.Client.Core.ViewModels.ExpenseInquiry
{
    /// <summary>
    /// Step in the expense inquiry flow where files are attached before the confirmation page.
    /// </summary>
    public class AddFileDocumentViewModel : BaseViewModel
    {
        #region Fields

        private FileFieldMetaData _document;
        /// <summary>
        /// Shared flow state passed in from the previous page; it stays null until
        /// OnNavigatingToAsync finds the "ExpenseInquiryContext" parameter.
        /// </summary>
        private ExpenseInquiryContext _expenseInquiryContext;
        #endregion

        #region Commands

        public Command ContinueCommand { get; private set; }

        #endregion

        #region Ctors

        public AddFileDocumentViewModel(INavigationService navigationService, INavigationStore navigationStore,
            IApiService managerService, IToastMessageHelper toastMessageHelper, IDialogService dialogService, ITranslator translatorService, ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            Title = Translator.Translate("AddDocumentTitle");
            Category = CategoryType.MyRequests;
            // The command's enabled state comes from CanExecuteContinue, which reads the attached
            // files on Document.
            ContinueCommand = new Command(
                async () => await ExecuteContinueAsync().ConfigureAwait(false), () => CanExecuteContinue());
            
            // Initialize must run here so Document is never null when CanExecuteContinue
            // dereferences it.
            Initialize();
        }
        #endregion

        #region TelemetryEvents

        /// <summary>
        /// Both telemetry ids identify this page as a step under the expense inquiry root event.
        /// </summary>
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.AddFileDocumentVisited;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ExpenseInquiryPageVisited;

        #endregion

        #region Properties

        /// <summary>
        /// Bound file field; the same instance is later handed to the context, so the files added
        /// here are what the confirmation page submits.
        /// </summary>
        public FileFieldMetaData Document
        {
            get => _document;
            set => SetProperty(ref _document, value);
        }
        #endregion

        #region Methods

        public bool CanExecuteContinue()
        {
            // Continue is enabled only when at least one file is attached; any null along the
            // chain disables it.
            if (Document.FileValue?.Value?.MultipleFilesValue != null && Document.FileValue?.Value?.MultipleFilesValue?.Count > 0)
            {
                return true;
            }

            return false;
        }
        
        public override Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            // When the parameter is missing, the previously held context, or null on a first
            // visit, is kept unchanged.
            if (navigationParameters.TryGetValue("ExpenseInquiryContext", out ExpenseInquiryContext expenseInquiryContext))
            {
                _expenseInquiryContext = expenseInquiryContext;
            }
            
            return base.OnNavigatingToAsync(navigationParameters);
        }
        private void Initialize()
        {
            // The backing field is set directly because this runs in the constructor, before any
            // view is bound.
            _document = new FileFieldMetaData(true)
            {
                FieldType = UIFieldTypes.FileUpload
            };
        }
        private async Task ExecuteContinueAsync()
        {
            // The same context object travels along the flow, so the chosen document is stored on
            // it before it is passed on.
            _expenseInquiryContext.Document = Document;
            // The key must match the one ExpenseInquiryConfirmationViewModel looks up in its
            // OnNavigatingToAsync.
            var navParams = new NavigationParameters
                        {
                            { "ExpenseInquiryContext", _expenseInquiryContext }
                        };
            await NavigationService.NavigateAsync<ExpenseInquiryConfirmationViewModel>(navParams).ConfigureAwait(false);
        }
        #endregion
    }
}
