/*
 * Drives the first step of an early-termination request for an agreement. The user picks who
 * initiated it, which loads a sorted list of reasons from the API service, then picks a reason and
 * may enter a business case ID. A reason whose options flag documentationRequired makes that ID
 * required. Continue stays disabled until a reason is chosen, the ID validates and the view is not
 * busy. Navigation supplies the contact and termination context before the view appears.
 * Continuing prepares a booking termination, stores the result and reason on the shared context,
 * and moves to the file-attachment step with a callback leading to the summary confirmation.
 */
namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.RequestToEarlyTerminate
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Fenmetor.BribeTec.Common;
    using Fenmetor.BribeTec.Common.Data;
    using Fenmetor.BribeTec.Common.Data.AmendAgreement;
    using Fenmetor.BribeTec.Common.Data.Billing;
    using Fenmetor.BribeTec.Common.Data.Service;
    using Fenmetor.BribeTec.Common.Data.Service.Billing;
    using Fenmetor.BribeTec.Common.Data.Validation;
    using Fenmetor.BribeTec.Common.Helpers;
    using Fenmetor.BribeTec.Common.Services;
    using Fenmetor.BribeTec.Common.Services.Configuration;
    using Fenmetor.BribeTec.Common.TelemetryEvents;
    using Core.Common;
    using Core.Extensions;
    using Core.Navigation;
    using Core.Utils.Commands;
    using Core.Utils.Navigation;
    using Diagnostics;
    using Resources;
    using Client.Services;
    using Fenmetor.BribeTec.Common.Telemetry;

    /// <summary>
    /// Provides the reason viewmodel.
    /// </summary>
    public class ReasonViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        /// Read only by PollingTimeout, to get the timeout for the prepare call.
        /// </summary>
        private readonly IConfiguration _configuration;

        private Agreement _selectedAgreement;
        private Contact _contact;
        /// <summary>
        /// Token source for the current prepare call; it is replaced on each Continue so that an
        /// earlier call still running can be cancelled first.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Shared with the other steps of the flow: it arrives through navigation and is passed on
        /// with the prepared termination and chosen reason filled in.
        /// </summary>
        private TerminationContext _terminationContext;
        private Requester _selectedTerminationRequester;
        private List<Requester> _terminationRequesters;
        private TerminationReason _selectedTerminationReason;
        private ObservableCollection<TerminationReason> _terminationReasons;
        /// <summary>
        /// Starts as an empty validatable value; UpdateCommentValidationRule adds or clears the
        /// required rule on this same instance.
        /// </summary>
        private ValidatableObject<string> _businessCaseId = new ValidatableObject<string>();

        #endregion Fields

        #region Constructor

        /// <inheritdoc />
        public ReasonViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IConfiguration configuration,
            IDialogService dialogService,
            ITranslator translator,
            ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, null, translator, telemetryService,
                dialogService)
        {
            Title = Translator.Translate("RequestEarlyTerminationTitle");
            _configuration = configuration;
            Category = CategoryType.Account;
            // The can-execute lambda is only re-read when ChangeCanExecute is raised, which this
            // class does on reason change, busy change and business case ID property changes.
            ContinueCommand = new AsyncCommand(ExecuteContinueAsync, () => CanExecuteContinue);
            // The two fixed requesters carry values 1 and 2; the value decides which reason list
            // LoadReasons fetches and is sent as the termination initiator.
            TerminationRequesters = new List<Requester>
            {
                new Requester
                {
                    RequesterName = Translator.Translate("CustomerInitiated"),
                    RequesterValue = 1
                },
                new Requester
                {
                    RequesterName = Translator.Translate("CentreInitiated"),
                    RequesterValue = 2
                }
            };
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets the command that is executed when the view continues to the next step.
        /// </summary>
        public AsyncCommand ContinueCommand { get; private set; }

        /// <summary>
        /// Gets the ID assigned by telemetry for the current view.
        /// </summary>
        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ViewEarlyTermination;

        /// <summary>
        /// Gets the general Root ID assigned by telemetry for the current view.
        /// </summary>
        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.AmendAgreement;

        /// <summary>
        /// Gets or sets the value of the selected contact.
        /// </summary>
        public Contact Contact
        {
            get => _contact;
            set => SetProperty(ref _contact, value);
        }

        /// <summary>
        /// Gets or sets the value of the selected SelectedTerminationRequester.
        /// </summary>
        public Requester SelectedTerminationRequester
        {
            get => _selectedTerminationRequester;
            set
            {
                // Reasons are reloaded only when SetProperty reports a change, so reselecting the
                // same requester does not refetch.
                if (SetProperty(ref _selectedTerminationRequester, value))
                {
                    // The returned task is not awaited, so the setter returns before the reasons
                    // arrive; failures are tracked inside LoadReasons.
                    LoadReasons();
                }
            }
        }

        /// <summary>
        /// Gets or sets the value of the selected SelectedTerminationReason.
        /// </summary>
        public TerminationReason SelectedTerminationReason
        {
            get => _selectedTerminationReason;
            set
            {
                if (SetProperty(ref _selectedTerminationReason, value))
                {
                    // Updating the validation rule first means the new IsValid state is in place
                    // when CanExecuteContinue is re-evaluated.
                    UpdateCommentValidationRule();
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Gets a value whether the option is selected.
        /// </summary>
        public bool IsRequesterSelected =>
            !string.IsNullOrEmpty(SelectedTerminationRequester?.RequesterName) && TerminationReasons?.Any() == true;

        /// <summary>
        /// Gets or sets the value of the business case ID.
        /// </summary>
        public ValidatableObject<string> BusinessCaseId
        {
            get => _businessCaseId;
            set => SetProperty(ref _businessCaseId, value);
        }

        /// <summary>
        /// Gets or sets the termination requester options.
        /// </summary>
        public List<Requester> TerminationRequesters
        {
            get => _terminationRequesters;
            set => SetProperty(ref _terminationRequesters, value);
        }

        /// <summary>
        /// Gets or sets the termination reason options.
        /// </summary>
        public ObservableCollection<TerminationReason> TerminationReasons
        {
            get => _terminationReasons;
            set
            {
                if (SetProperty(ref _terminationReasons, value))
                {
                    // IsRequesterSelected depends on this list, so its change is raised here; the
                    // null assigned at the start of LoadReasons makes it false until reasons
                    // arrive.
                    OnPropertyChanged(nameof(IsRequesterSelected));
                }
            }
        }

        /// <summary>
        /// Gets or sets the termination context.
        /// </summary>
        public TerminationContext TerminationContext
        {
            get => _terminationContext;
            set => SetProperty(ref _terminationContext, value);
        }

        /// <summary>
        /// Gets the value whether the Continue command can be executed.
        /// </summary>
        public bool CanExecuteContinue => SelectedTerminationReason != null && BusinessCaseId != null &&
                                          BusinessCaseId.IsValid && !IsBusy;

        /// <summary>
        /// Gets or sets the value of the selected agreement.
        /// </summary>
        public Agreement SelectedAgreement
        {
            get => _selectedAgreement;
            set => SetProperty(ref _selectedAgreement, value);
        }

        #endregion Properties

        #region Methods

        /// <inheritdoc />
        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);
            // This cached customer context is what OnNavigatedToAsync checks for a selected
            // account.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

            if (navigationParameters.TryGetValue("contact", out Contact contact))
            {
                Contact = contact;
            }

            // The business case handler is attached only when a termination context arrives, and
            // removed again just before leaving for the attachment step.
            if (navigationParameters.TryGetValue("actionContext", out TerminationContext terminationContext))
            {
                TerminationContext = terminationContext;
                // SelectedAgreement has to be set before a requester is chosen, because
                // LoadReasons reads its ProductTypeId and CreateBookingTerminationObject reads its
                // booking.
                SelectedAgreement = TerminationContext.SelectedAgreement;
                BusinessCaseId.PropertyChanged += BusinessCaseId_PropertyChanged;
            }
        }

        /// <inheritdoc />
        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // Without a selected account the flow cannot continue, so the user is sent back to the
            // navigation item screen.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateBackToAsync<NavigationItemViewModel>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Loads the termination reasons.
        /// </summary>
        public async Task LoadReasons()
        {
            try
            {
                // Clearing first hides the previous requester's reasons while the new list loads;
                // if the call returns nothing or throws, the list stays null.
                TerminationReasons = null;
                // A customer-initiated requester (value 1) passes isCustomer true. Any
                // other requester passes false for both flags, so the two requesters can receive
                // different reason lists.
                var terminationReasons = SelectedTerminationRequester.RequesterValue == 1
                    ? await ManagerService.GetTerminationReasons(SelectedAgreement.ProductTypeId, false, true).ConfigureAwait(false)
                    : await ManagerService.GetTerminationReasons(SelectedAgreement.ProductTypeId, false, false)
                        .ConfigureAwait(false);
                // A null or empty result leaves the list null and the current reason selection
                // unchanged.
                if (terminationReasons?.Any() == true)
                {
                    // Sorted by description for display; the reason objects are the same ones
                    // searched below.
                    TerminationReasons =
                        terminationReasons.OrderBy(a => a.Description)
                            .ToObservableCollection();
                    // Preselects the reason whose Id is "152000" when present; otherwise
                    // FirstOrDefault yields null, the selection is cleared and Continue is
                    // disabled.
                    SelectedTerminationReason =
                        terminationReasons.FirstOrDefault(reason => reason.Id == "152000");
                }
            }
            catch (Exception ex)
            {
                ex.TrackError();
            }
        }

        /// <summary>
        /// Sets whether the view is busy while it is performing an asynchronous operation.
        /// </summary>
        /// <param name="busy">Value to set busy to.</param>
        protected override Task SetIsBusy(bool busy) => base.SetIsBusy(busy).ContinueWith(_ =>
        {
            // The refresh runs as a continuation after the base busy change finishes, so
            // CanExecuteContinue reads the updated IsBusy.
            ContinueCommand?.ChangeCanExecute();
        });

        /// <summary>
        /// Executes the continue command async.
        /// </summary>
        private async Task ExecuteContinueAsync()
        {
            // Marking busy first disables Continue, so a second tap cannot start another request
            // while this one runs.
            await SetIsBusy(true).ConfigureAwait(false);
            try
            {
                // Cancels any earlier prepare call still in flight before a new token source
                // replaces it.
                TryCancelOperation();

                _cancellationTokenSource = new CancellationTokenSource();
                // PollingTimeout is in seconds: a setting of "90" cancels the call after 90
                // seconds, and a missing or non-numeric setting falls back to 60.
                _cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(PollingTimeout));

                var booking = CreateBookingTerminationObject();
                var termination = await ManagerService.PrepareBookingTermination(booking, _cancellationTokenSource.Token)
                    .ConfigureAwait(false);

                // A null result counts as a failure: the user sees the generic error, and an
                // exception is created only to be tracked, never thrown.
                if (termination == null)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                            Translator.Translate("ErrorOccurred"), Translator.Translate("Ok"))
                        .ConfigureAwait(false);
                    new Exception(AppResources.EarlyTerminationPostError).TrackError();
                }
                else
                {
                    if (termination.ExitFees != null)
                    {
                        // Each exit fee is given the agreement's currency and decimal count so
                        // later steps can format amounts.
                        foreach (var exitFee in termination.ExitFees)
                        {
                            exitFee.Currency = SelectedAgreement.Currency;
                            exitFee.NumberOfDigits = SelectedAgreement.NumberOfDecimals;
                        }
                    }

                    // The shared context now carries the prepared termination and reason for the
                    // later steps.
                    TerminationContext.Termination = termination;
                    TerminationContext.Reason = SelectedTerminationReason;
                    // Detached here because the view is leaving; on failure it stays attached so
                    // edits still refresh Continue.
                    BusinessCaseId.PropertyChanged -= BusinessCaseId_PropertyChanged;

                    // Handed to the attachment step as onCompleted; when invoked it navigates to
                    // the summary confirmation with the parameters it receives and false as the
                    // second argument.
                    void OnCompleted(INavigationParameters p) =>
                        NavigationService.NavigateAsync<SummaryConfirmationViewModel>(p, false);

                    // isMandatory applies the same documentationRequired test as
                    // UpdateCommentValidationRule, so the attachment step knows whether files are
                    // required.
                    var navigationParameters = new NavigationParameters()
                    {
                        { "agreement", SelectedAgreement },
                        { "actionContext", TerminationContext },
                        { "contact", Contact },
                        { "isMandatory" , SelectedTerminationReason?.Options?.ContainsKey("documentationRequired") == true && SelectedTerminationReason?.Options["documentationRequired"] == true},
                        { "onCompleted", new Action<INavigationParameters>(OnCompleted) }
                    };
                    await NavigationService.NavigateAsync<AmendAgreementAddFileViewModel>(navigationParameters)
                        .ConfigureAwait(false);
                }
                
            }
            catch (Exception e)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                        Translator.Translate("ErrorOccurred"), Translator.Translate("Ok"))
                    .ConfigureAwait(false);
                e.TrackError();
            }
            finally
            {
                // Runs on every path, whether success, null result or exception, so Continue
                // becomes usable again.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private void TryCancelOperation()
        {
            // Cancels and disposes the previous source; the field is then overwritten by the
            // caller.
            if (_cancellationTokenSource != null && _cancellationTokenSource.Token.CanBeCanceled)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }
        }

        private void UpdateCommentValidationRule()
        {
            // A reason needs documentation only when its Options exist, contain the
            // documentationRequired key and that entry is true.
            if (SelectedTerminationReason?.Options?.ContainsKey("documentationRequired") == true &&
                SelectedTerminationReason?.Options["documentationRequired"] == true)
            {
                // The required rule is added only when none is present, so switching between
                // reasons that need documentation does not stack duplicate rules.
                if (!BusinessCaseId?.Validations.OfType<RequiredValidationRule<string>>().Any() == true)
                {
                    BusinessCaseId?.Validations.Add(new RequiredValidationRule<string>());
                }

                // Validating right away updates IsValid, so an empty ID disables Continue as soon
                // as such a reason is picked.
                BusinessCaseId?.Validate();
            }
            else if (BusinessCaseId != null)
            {
                // Any other reason removes every rule and forces IsValid to true, so an empty ID
                // no longer blocks Continue.
                BusinessCaseId.Validations.Clear();
                BusinessCaseId.IsValid = true;
            }
        }

        private BookingTerminationDto CreateBookingTerminationObject()
        {
            // Built from the current selections, so a reason, a requester and the context must be
            // set; int.Parse throws on a non-numeric reason Id, and ExecuteContinueAsync catches
            // and reports that. The date sent is one day after the context's date, for example the
            // 10th is sent as the 11th, and the notice date is today marked as UTC.
            BookingTerminationDto bookingTerminationDto = new BookingTerminationDto
            {
                BookingId = TerminationContext.SelectedAgreement.BookingId,
                TerminationTypeId = 5000,
                TerminationReasonId = int.Parse(SelectedTerminationReason.Id),
                TerminationInitiatorId = SelectedTerminationRequester.RequesterValue,
                TerminationDate =
                    TerminationContext.TerminationDate.AddDays(1),
                Comments = BusinessCaseId?.Value,
                NoticeDate = DateTimeHelper.AsUtc(DateTime.Today)
            };

            return bookingTerminationDto;
        }

        /// <summary>
        /// Read from configuration on every access, so a changed setting applies to the next
        /// Continue.
        /// </summary>
        private int PollingTimeout
        {
            get
            {
                var seconds = _configuration.GetString("jobStatusPollingTimeout");
                return int.TryParse(seconds, out int value) ? value : 60;
            }
        }

        /// <summary>
        /// Raised for any property change on the business case value, including IsValid, so the
        /// Continue state follows validation results.
        /// </summary>
        private void BusinessCaseId_PropertyChanged(object sender, PropertyChangedEventArgs e) =>
            ContinueCommand?.ChangeCanExecute();

        #endregion Methods
    }
}
