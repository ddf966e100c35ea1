/*
 * Submits an employee expense inquiry at the end of the flow. The shared ExpenseInquiryContext
 * arrives through navigation, and the account and centre contexts are loaded from cache each time
 * the page appears. SubmitCommand turns all of these into an EmployeeExpenseInquiry with an XML
 * description block, posts it together with the attached files, and reports the result in a
 * dialog. Success returns to CategoryViewModel, while failures keep the page open. IsBusy is set
 * around the submit, and the PropertyChanged handler refreshes SubmitCommand so it cannot run
 * twice at once.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;
using System.Xml.Linq;
using System.Text;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.ExpenseInquiry
{
    /// <summary>
    /// Implements IPageLifeCycleEvents so the page's OnAppearing reaches this view model and
    /// refreshes the cached contexts.
    /// </summary>
    public class ExpenseInquiryConfirmationViewModel : BaseViewModel, IPageLifeCycleEvents
    {
        #region Commands

        public Command SubmitCommand { get; private set; }

        #endregion

        #region Fields

        private readonly IConfiguration _configuration;
        /// <summary>
        /// Holds the time-limited source from the most recent submit; it stays null until the first
        /// submit.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Seconds, filled once by SetPollingTimeout in the constructor; an existing instance does
        /// not pick up later configuration changes.
        /// </summary>
        private int jobStatusPollingTimeout = 0;
        private ExpenseInquiryContext _expenseInquiryContext;
        /// <summary>
        /// Centre navigation item whose LocationNumber and LinkId become the request's
        /// LocationNumber and CategoryId.
        /// </summary>
        private NavigationItem _centerContext;

        #endregion

        #region Ctor

        public ExpenseInquiryConfirmationViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            IDialogService dialogService,
            IConfiguration configuration, ITranslator translatorService, ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            Title = Translator.Translate("ExpenseInquiry");
            Category = CategoryType.MyRequests;

            _configuration = configuration;
            // SubmitCommand's enabled state comes from CanExecute, which depends only on IsBusy.
            SubmitCommand = new Command(
                async () => await ExecuteSubmitAsync().ConfigureAwait(false), () => CanExecute());
            // Reads the configuration at construction, so jobStatusPollingTimeout is set before
            // any submit can start.
            SetPollingTimeout();

            // Subscribing to its own PropertyChanged lets IsBusy changes made in the base class
            // refresh SubmitCommand.
            PropertyChanged += ExpenseInquiryConfirmationViewModel_PropertyChanged;
        }
        #endregion

        #region TelemetryEvents

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ExpenseInquiryConfirmationVisited;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ExpenseInquiryPageVisited;

        #endregion

        #region Properties

        public ExpenseInquiryContext ExpenseInquiryContext
        {
            get => _expenseInquiryContext;
            set => SetProperty(ref _expenseInquiryContext, value);
        }

        public NavigationItem CenterContext
        {
            get => _centerContext;
            set => SetProperty(ref _centerContext, value);
        }
        #endregion

        #region Methods
        public override Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            // If the parameter is absent, the existing context is kept; submit then works from
            // whatever context was last set, or fails on null.
            if (navigationParameters.TryGetValue("ExpenseInquiryContext", out ExpenseInquiryContext expenseInquiryContext))
            {
                ExpenseInquiryContext = expenseInquiryContext;
            }
            
            return base.OnNavigatingToAsync(navigationParameters);
        }

        public void SetPollingTimeout()
        {
            // Worked values: "45" gives 45 seconds, and a missing or blank setting gives 60.
            string timeOutValue = _configuration.GetString("jobStatusPollingTimeout");
            if (!string.IsNullOrWhiteSpace(timeOutValue))
            {
                int timeOutIntValue;
                // A value that is not a number parses to 0, which gives a zero-second limit rather
                // than the 60-second default.
                int.TryParse(timeOutValue, out timeOutIntValue);
                jobStatusPollingTimeout = timeOutIntValue;
            }
            else
            {
                // Default of 60 seconds when no setting is configured.
                jobStatusPollingTimeout = 60;
            }
        }
        
        /// <summary>
        /// Builds the request object only; it sends nothing and does not touch IsBusy.
        /// </summary>
        public EmployeeExpenseInquiry NewEployeeExpenseInquiry()
        {
            // Inquiry details are sent as numbered Description elements; the back office reads
            // each field by its position, so changing the order or numbering changes what each
            // value means.
            var xml = new XDocument(
                new XElement("root",
                    new XElement("Description0", ExpenseInquiryContext.UserInfo.Name),
                    new XElement("Description1", ExpenseInquiryContext.UserInfo.Email),
                    new XElement("Description2", ExpenseInquiryContext.UserInfo.PhoneNumber),
                    new XElement("Description3", ExpenseInquiryContext.Amount),
                    new XElement("Description4", ExpenseInquiryContext.Currency),
                    new XElement("Description5", ExpenseInquiryContext.ClaimReference),
                    new XElement("Description6", ExpenseInquiryContext.DocumentFileNames),
                    new XElement("Description7", ExpenseInquiryContext.Description)
                    ));
            
            // The account id and centre fields use null-conditional access, so a submit before
            // OnAppearing has loaded the contexts sends nulls there, while UserInfo is
            // dereferenced directly and must be present on the context.
            var data = new EmployeeExpenseInquiry
            {
                AccountId = Context?.Id,
                Description = "Employee Expense Inquiry",
                LocationNumber = CenterContext?.LocationNumber,
                Type = "Guery",
                CategoryId = CenterContext?.LinkId,
                RequesterEmail = ExpenseInquiryContext.UserInfo.Email,
                SubSource = "1088",
                ServiceRequestSource = "CRM",
                ServiceRequestTypeName = "Employee Expense Inquiry",
                Source = "1016",
                SubCategoryId = "1086",
                XmlContent = xml.ToString(),
                ExternalReferenceIds = new System.Collections.Generic.List<ExternalReferenceId>()
            };

            return data;
        }
        
        async void IPageLifeCycleEvents.OnAppearing()
        {
            // Context is looked up under this page's MyRequests category and CenterContext under
            // Centre; both reload on every appearance.
            Context = await GetCachedContext(Category).ConfigureAwait(false);
            CenterContext = await GetCachedContext(CategoryType.Centre).ConfigureAwait(false);
        }
        
        private void ExpenseInquiryConfirmationViewModel_PropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // SubmitCommand can only run when IsBusy is false, so the button is refreshed whenever
            // the busy state changes.
            if (e.PropertyName == nameof(BaseViewModel.IsBusy))
            {
                SubmitCommand.ChangeCanExecute();
            }
        }

        private async Task ExecuteSubmitAsync()
        {
            // Marking busy first makes CanExecute return false, so a second tap during the post
            // does nothing.
            await SetIsBusy(true).ConfigureAwait(false);
            try
            {
                // Any earlier token source is cancelled and disposed before a new one replaces it.
                TryCancelOperation();
                _cancellationTokenSource = new CancellationTokenSource();
                // The token source is created and given a time limit, but it is never passed to
                // PostEmployeeExpenseInquiry.
                _cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(jobStatusPollingTimeout));
                // The request is built from the context at tap time, so everything entered earlier
                // in the flow is included.
                var postObj = NewEployeeExpenseInquiry();
                // Assumes at least one file exists; this holds because the previous page enables
                // Continue only with a file attached.
                var submitResult = await ManagerService.PostEmployeeExpenseInquiry(postObj, ExpenseInquiryContext.Document.FileValue.Value.MultipleFilesValue.ToList()).ConfigureAwait(false);

                // A null result counts as a failure: an error is shown and the page stays open.
                if (submitResult == null)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
                    Diagnostics.Telemetry.TrackError(new Exception(AppResources.BookingCommentsPostError));
                    return;
                }
                // Telemetry and navigation happen only after this awaited dialog, and only on the
                // success path.
                await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("ExpenseInquirySubmitSuccess"), Translator.Translate("Ok")).ConfigureAwait(false);

                // Records the service request type name, type and source of the request just sent.
                TelemetryService.TrackActionEvent(new SubmitExpenseInquiryTelemetryAction(postObj?.ServiceRequestTypeName, postObj?.Type, postObj?.ServiceRequestSource));

                // Returns straight to CategoryViewModel instead of the previous page in the flow.
                await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
            }
            catch (TaskCanceledException timeoutEx)
            {
                // The timeout dialog appears only while this page is still the current one, so it
                // does not pop up over another page after the user has navigated away.
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(Translator.Translate("Timeout"), Translator.Translate("TimeOutErrorOccured"), Translator.Translate("Ok")).ConfigureAwait(false);
                }

                Diagnostics.Telemetry.TrackError(timeoutEx);
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
                Diagnostics.Telemetry.TrackError(ex);
            }
            finally
            {
                // Runs on every path, including the early return, so the submit button is enabled
                // again.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private bool CanExecute()
        {
            // Busy state is the only condition here; file presence is not checked again on this
            // page.
            return !IsBusy;
        }

        private void TryCancelOperation()
        {
            // A token taken from a CancellationTokenSource can always be cancelled, so this check
            // is true whenever a source is held.
            if (_cancellationTokenSource != null && _cancellationTokenSource.Token.CanBeCanceled)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }
        }
        #endregion
    }
}
