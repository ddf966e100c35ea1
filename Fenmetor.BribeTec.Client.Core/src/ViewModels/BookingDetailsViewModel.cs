/*
 * Drives the screen where a meeting-room booking's host is checked in or, if already checked in,
 * checked out. Arriving on the screen loads the booking from the navigation parameters, fetches
 * its invitees and business rules, builds the validated start-time, end-time and
 * telephone-extension fields, and records the notes as loaded. Changing the end time or the
 * extensions asks the API for the checkout price, and a newer price, check-in or check-out request
 * cancels a pending one through a shared token source. Continue shows a confirmation dialog whose
 * submit runs check-in or check-out depending on IsHostCheckedIn, while comments can be saved on
 * their own. The busy flag gates every command, and SetIsBusy re-evaluates their can-execute state
 * on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Extensions;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Helpers;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    /// <summary>
    /// Holds the editable state of one booking for the check-in/check-out page, with validated
    /// fields built from the server's business rules and commands whose availability follows busy
    /// and validation state.
    /// </summary>
    public class BookingDetailsViewModel : BaseViewModel
    {
        private readonly IConfiguration _configuration;
        private readonly IFormatSource _dateTimeFormatSource;

        /// <summary>
        /// Starts as an empty collection, so an absent invitation still leaves a list into which
        /// GetVisitorData can insert the host.
        /// </summary>
        private ObservableCollection<Invitee> _presentPeople = new ObservableCollection<Invitee>();
        /// <summary>
        /// Chosen in OnNavigatingToAsync before InitializeAsync builds the confirmation dialog view
        /// model, which receives this value, so it has to be set first.
        /// </summary>
        private TelemetryEventId _confirmationDialogTelemetryEventId;
        /// <summary>
        /// Last fee result from the API. It stays null until a checked-in booking has been priced,
        /// and HasAdditionalFee, the Continue description and the checkout command all read it.
        /// </summary>
        private BookingCheckoutAdditionalFeesDto _checkOutPrice;
        /// <summary>
        /// Replaced on every check-in, check-out and price calculation by SetCancellation.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private ValidatableObject<int> _expectedNumberOfPeople;
        private ValidatableObject<TimeSpan?> _bookingStartTime;
        private ValidatableObject<TimeSpan?> _bookingEndTime;
        private Booking _booking;
        private int _selectedIndex;
        /// <summary>
        /// Baselines the notes had when loaded or last saved; CanSubmitComment compares the current
        /// notes against them.
        /// </summary>
        private string _initalCentreNotes;
        private string _initalClientNotes;
        private string _clientNotes;
        private string _centreNotes;
        private string _visitorSubject;
        private string _visitorNotes;
        private BusinessRuleCollectionField<string> _telephoneExtensions;
        private bool _isTotalPriceChanging;
        /// <summary>
        /// Three states: null while a price calculation is pending or after one was cancelled, true
        /// after it failed, false when Continue may proceed. CanExecuteContinue treats null as an
        /// error.
        /// </summary>
        private bool? _hasAdditionalFeeError;
        private decimal _totalPrice;

        public BookingDetailsViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IDialogService dialogService,
            IConfiguration configuration,
            ITranslator translatorService,
            IFormatSourceFactory formatSourceFactory,
            ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, null, translatorService, telemetryService, dialogService)
        {
            Title = Translator.Translate("ReceiveAVisitor");
            Category = CategoryType.Company;

            _configuration = configuration;
            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();

            ServiceCommand = new AsyncCommand(ExecuteServiceCommandAsync, () => !IsBusy);
            // The async method is started and not awaited, so the command returns before
            // navigation to the payment page completes.
            PaymentCommand = new Command(() => ExecutePaymentCommandAsync().ConfigureAwait(false), () => !IsBusy);
            // Availability comes from CanExecuteContinue and is refreshed when
            // HasAdditionalFeeError changes and after each SetIsBusy call.
            ContinueCommand = new AsyncCommand(ExecuteContinueCommandAsync, () => CanExecuteContinue);
            SubmitCommentCommand = new AsyncCommand(ExecuteSubmitCommentCommandAsync, () => CanSubmitComment);
            // The execute action does nothing, so this command's effect lies in its can-execute
            // check, which validates a candidate extension through CanAddExtension.
            AddExtensionValidationCommand = new Command<string>(newExtension => OnTelephoneExtensionAdding(newExtension), newExtension => CanAddExtension(newExtension));
        }

        #region Properties

        public AsyncCommand ServiceCommand { get; set; }

        public Command PaymentCommand { get; set; }

        public AsyncCommand ContinueCommand { get; set; }

        public AsyncCommand SubmitCommentCommand { get; set; }

        public Command AddExtensionValidationCommand { get; set; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.TrackMeetingRoomCheckinViewNavigation;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.GetMeetingRoomCheckinView;

        public BusinessRuleCollectionField<string> TelephoneExtensions
        {
            get => _telephoneExtensions;
            set => SetProperty(ref _telephoneExtensions, value);
        }

        public bool IsTotalPriceChanging
        {
            get => _isTotalPriceChanging;
            set => SetProperty(ref _isTotalPriceChanging, value);
        }

        public string VisitorSubject
        {
            get => _visitorSubject;
            set => SetProperty(ref _visitorSubject, value);
        }

        public string VisitorNotes
        {
            get => _visitorNotes;
            set => SetProperty(ref _visitorNotes, value);
        }

        public ValidatableObject<TimeSpan?> BookingStartTime
        {
            get => _bookingStartTime;
            set
            {
                // TimeSpanIncreaseValue depends only on Booking, but bound time pickers re-read
                // the step whenever a new field object is assigned.
                if (SetProperty(ref _bookingStartTime, value))
                {
                    OnPropertyChanged(nameof(TimeSpanIncreaseValue));
                }
            }
        }

        public ValidatableObject<TimeSpan?> BookingEndTime
        {
            get => _bookingEndTime;
            set
            {
                if (SetProperty(ref _bookingEndTime, value))
                {
                    OnPropertyChanged(nameof(TimeSpanIncreaseValue));
                }
            }
        }

        public Booking Booking
        {
            get => _booking;
            set
            {
                if (SetProperty(ref _booking, value))
                {
                    // BookingTitle is derived from Booking, so a new booking must also refresh the
                    // title binding.
                    OnPropertyChanged(nameof(BookingTitle));
                }
            }
        }

        public bool? HasAdditionalFeeError
        {
            get => _hasAdditionalFeeError;
            set
            {
                if (SetProperty(ref _hasAdditionalFeeError, value))
                {
                    // Continue depends on the fee state, so its can-execute is re-evaluated
                    // whenever that state changes.
                    ContinueCommand.ChangeCanExecute();
                }
            }
        }

        public ValidatableObject<int> ExpectedNumberOfPeople
        {
            get => _expectedNumberOfPeople;
            set => SetProperty(ref _expectedNumberOfPeople, value);
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }

        public ObservableCollection<Invitee> PresentPeople
        {
            get => _presentPeople;
            set
            {
                if (SetProperty(ref _presentPeople, value))
                {
                    // Both values are derived from the collection instance, so replacing the
                    // collection has to notify them; adding or removing items within the same
                    // collection does not.
                    OnPropertyChanged(nameof(PresentPeopleCount));
                    OnPropertyChanged(nameof(IsPresentPeopleCollectionEmpty));
                }
            }
        }

        public decimal TotalPrice
        {
            get => _totalPrice;
            set
            {
                if (SetProperty(ref _totalPrice, value))
                {
                    // CalculateTotalBookingPrice sets _checkOutPrice before TotalPrice, so
                    // HasAdditionalFee is already current when this notification fires.
                    OnPropertyChanged(nameof(HasAdditionalFee));
                }
            }
        }

        /// <summary>
        /// Appends the contact in parentheses when it has one. Example: Title "Room A" with
        /// ContactName "Sam" gives "Room A (Sam)"; with an empty contact it gives "Room A".
        /// </summary>
        public string BookingTitle => $"{Booking?.Title}{(!string.IsNullOrEmpty(Booking?.ContactName) ? $" ({Booking?.ContactName})" : string.Empty)}";

        public int PresentPeopleCount => PresentPeople?.Count ?? 0;

        /// <summary>
        /// A null collection yields false here rather than true, because null?.Any() is null, which
        /// does not equal false.
        /// </summary>
        public bool IsPresentPeopleCollectionEmpty => PresentPeople?.Any() == false;

        /// <summary>
        /// Counts the note fields that contain non-whitespace text. Example: ClientNotes "ok" and
        /// CentreNotes "  " give 1.
        /// </summary>
        public int CommentsCount
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(ClientNotes) && !string.IsNullOrWhiteSpace(CentreNotes))
                {
                    return 2;
                }

                if (!string.IsNullOrWhiteSpace(ClientNotes) || !string.IsNullOrWhiteSpace(CentreNotes))
                {
                    return 1;
                }

                return 0;
            }
        }

        public string ClientNotes
        {
            get => _clientNotes;
            set
            {
                if (SetProperty(ref _clientNotes, value))
                {
                    // Besides the notes themselves, the count, the submit flag and the submit
                    // command's can-execute all depend on these notes and are refreshed here.
                    OnPropertyChanged(nameof(ClientNotes));
                    OnPropertyChanged(nameof(CommentsCount));
                    OnPropertyChanged(nameof(CanSubmitComment));
                    SubmitCommentCommand.ChangeCanExecute();
                }
            }
        }

        public string CentreNotes
        {
            get => _centreNotes;
            set
            {
                if (SetProperty(ref _centreNotes, value))
                {
                    // Mirrors ClientNotes, so that edits to either note field affect the count and
                    // whether comments can be submitted.
                    OnPropertyChanged(nameof(CentreNotes));
                    OnPropertyChanged(nameof(CommentsCount));
                    OnPropertyChanged(nameof(CanSubmitComment));
                    SubmitCommentCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// False while no price has been fetched, because the lifted comparison of null with 0 is
        /// false.
        /// </summary>
        public bool HasAdditionalFee => _checkOutPrice?.AdditionalFees > 0;

        /// <summary>
        /// Step for the time pickers: 15 minutes for private offices, 30 minutes for any other
        /// product or when Booking is null.
        /// </summary>
        public TimeSpan TimeSpanIncreaseValue => Booking?.ProductType == ProductTypes.PrivateOffice ? new TimeSpan(0, 15, 0) : new TimeSpan(0, 30, 0);

        public ConfirmationDialogWithDescriptionViewModel ConfirmationDialogWithDescriptionViewModel { get; set; }

        /// <summary>
        /// Enabled when at least one note is non-blank and differs from its baseline, and nothing
        /// is running. Example: ClientNotes loaded as "a" and still "a", with CentreNotes blank,
        /// gives false. Clearing a note to blank never enables submission by itself.
        /// </summary>
        private bool CanSubmitComment => ((!string.IsNullOrWhiteSpace(ClientNotes) && !ClientNotes.Equals(_initalClientNotes)) ||
                                          (!string.IsNullOrWhiteSpace(CentreNotes) && !CentreNotes.Equals(_initalCentreNotes))) && !IsBusy;

        /// <summary>
        /// Extensions must validate in both cases; a null extension field makes the whole condition
        /// false. When not checked in, only the start time must be valid. When checked in, the end
        /// time must be valid and the last price calculation must have succeeded, because a null
        /// fee state counts as an error.
        /// </summary>
        private bool CanExecuteContinue =>
                    !IsBusy &&
                    TelephoneExtensions?.Validate() == true &&
                    (Booking.IsHostCheckedIn || (!Booking.IsHostCheckedIn && BookingStartTime.IsValid)) &&
                    (!Booking.IsHostCheckedIn || (Booking.IsHostCheckedIn && BookingEndTime.IsValid && !HasAdditionalFeeError.GetValueOrDefault(true)));

        /// <summary>
        /// Reads the configured timeout in seconds on every access and falls back to 60 when the
        /// value is missing or is not an integer.
        /// </summary>
        private int PollingTimeout
        {
            get
            {
                var timeoutConfig = _configuration.GetString("jobStatusPollingTimeout");
                int timeout;
                return int.TryParse(timeoutConfig, out timeout) ? timeout : 60;
            }
        }

        #endregion
        #region ViewModel Lifecyle

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);

            // Returning from a child page keeps the current edits and loaded data; only
            // OnNavigatedToAsync refreshes the price then.
            if (navigationParameters.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // Must be loaded before InitializeAsync, which casts Context to NavigationItem to
                // get the location number for the business rules.
                Context = await GetCachedContext(CategoryType.Centre).ConfigureAwait(false);

                if (navigationParameters.TryGetValue("selectedBooking", out Booking booking))
                {
                    Booking = booking;
                    // The confirmation dialog tracks a checkout click for a checked-in host and a
                    // check-in click otherwise.
                    _confirmationDialogTelemetryEventId = Booking.IsHostCheckedIn ? TelemetryEventId.TrackMeetingRoomCheckoutButtonClick : TelemetryEventId.TrackMeetingRoomCheckinButtonClick;
                }

                // InitializeAsync dereferences the booking, so a missing "selectedBooking"
                // parameter ends up in the catch below.
                await InitializeAsync(Booking).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Load failures are only tracked, and no dialog is shown, so the page stays with
                // whatever fields were built before the error.
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs on every arrival, including back navigation, so the checkout price is recalculated
        /// each time the page becomes visible.
        /// </summary>
        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                await CalculateTotalBookingPrice().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // Callers continue with ConfigureAwait(false) and may be on a background thread, so
            // the can-execute refreshes are queued to the main thread. The returned task completes
            // once they are queued, not after they have run.
            return base.SetIsBusy(busy).ContinueWith(task =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    ContinueCommand?.ChangeCanExecute();
                    PaymentCommand?.ChangeCanExecute();
                    ServiceCommand?.ChangeCanExecute();
                    SubmitCommentCommand?.ChangeCanExecute();
                    // The dialog's submit button shares the busy gate, so it is refreshed here
                    // along with the page commands.
                    ConfirmationDialogWithDescriptionViewModel?.SubmitCommand?.ChangeCanExecute();
                });
            });
        }

        #endregion

        #region ViewModel Properties

        private async Task InitializeAsync(Booking booking)
        {
            //Initialize ExpectedNumberOfPeople
            ExpectedNumberOfPeople = new ValidatableObject<int> { Value = booking.PeopleExpected };
            // Expected people may not exceed room capacity. Example: capacity 8 with 10 expected
            // makes the field invalid and shows the translated capacity message.
            ExpectedNumberOfPeople.AddRule(new CompareToValidationRule<int> { Operation = Operation.LessOrEqualThan, ValueToCompare = booking.Capacity, ValidationMessage = Translator.Translate("ExceedRoomCapacityMessage") });

            // Visitor data comes first, then the business rules that create the time and extension
            // fields. The price calculations in OnNavigatedToAsync and the change handlers rely on
            // those fields.
            await GetVisitorData(booking.Id, booking.HostContact).ConfigureAwait(false);
            await GetMeetingRoomBusinessRules(booking.Id, ((NavigationItem)Context).LocationNumber).ConfigureAwait(false);

            // Sets the note baselines after the notes themselves, so submitting comments starts
            // out disabled.
            ResolveBookingComments(booking);

            // Initial price from the booking; for a checked-in host it is replaced by the checkout
            // total once CalculateTotalBookingPrice succeeds.
            TotalPrice = booking?.Price ?? decimal.Zero;

            // Built once per load and reused by ExecuteContinueCommandAsync, which only changes
            // its Description before showing it.
            ConfirmationDialogWithDescriptionViewModel = new ConfirmationDialogWithDescriptionViewModel(NavigationService, _confirmationDialogTelemetryEventId)
            {
                SubmitCommand = new AsyncCommand(async () =>
                {
                    // The dialog is closed before the check-in or check-out request starts, so the
                    // busy state and any result dialogs appear on this page.
                    await NavigationService.PopDialog().ConfigureAwait(false);

                    if (Booking.IsHostCheckedIn)
                    {
                        await ExecuteCheckOutCommandAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        await ExecuteCheckInCommandAsync().ConfigureAwait(false);
                    }
                }, () => !IsBusy)
            };
        }

        /// <summary>
        /// Fetches the rules for this booking at this location and turns them into the validated
        /// fields the page binds to.
        /// </summary>
        private async Task GetMeetingRoomBusinessRules(string bookingId, string locationNumber)
        {
            var businessMetadata = await ManagerService.GetBusinessRule(
                locationNumber,
                null,
                null,
                null,
                inventorySaleId: bookingId,
                ruleType: "meetingroom").ConfigureAwait(false);

            // With no rules the fields are not created; TelephoneExtensions stays null on first
            // load, which keeps Continue disabled.
            if (businessMetadata == null)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("NoBusinessRulesMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                return;
            }

            var breRules = BuildMetadata.CreateMetadata(businessMetadata, true, false, null);

            BookingStartTime = BusinessRuleFieldFactory.CreateStartTimeField(breRules.StartTime, _dateTimeFormatSource, Translator);
            BookingEndTime = BusinessRuleFieldFactory.CreateEndTimeField(breRules.EndTime, _dateTimeFormatSource, Translator);
            // Any change to the end-time field, including its validation state, triggers a new
            // price calculation. Each load subscribes to the newly created field objects.
            BookingEndTime.PropertyChanged += BookingEndTime_PropertyChanged;
            TelephoneExtensions = BusinessRuleFieldFactory.CreateTelephoneExtensionsField(breRules.TelephoneExtensions, Translator);
            // Adding or removing an extension changes the telephone charges, so the price is
            // recalculated.
            TelephoneExtensions.ValueChanged += TelephoneExtensions_ValueChanged;
        }

        private async void BookingEndTime_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The changed property is not inspected; every notification starts a fresh calculation
            // that cancels any earlier pending one.
            await CalculateTotalBookingPrice().ConfigureAwait(false);
        }

        /// <summary>
        /// Fills the subject, notes and attendee list from the invitation, then makes sure the host
        /// appears in that list and is flagged.
        /// </summary>
        private async Task GetVisitorData(string bookingId, ContactSearchResult contactHost)
        {
            var booking = await ManagerService.GetBookingInvitation(bookingReference: bookingId).ConfigureAwait(false);

            if (booking != null)
            {
                VisitorSubject = booking?.Subject;
                VisitorNotes = booking?.Note;
                // An invitation without invitees still yields an empty, non-null collection.
                PresentPeople = booking?.AllInvitees?.ToObservableCollection() ?? new ObservableCollection<Invitee>();
            }

            if (contactHost != null)
            {
                // The host is matched by comparing the first e-mail address of the host contact
                // with each invitee's e-mail value.
                var host = PresentPeople?.FirstOrDefault(x => x.Email.EmailValue == contactHost.ContactEmails.FirstOrDefault());

                if (host != null)
                {
                    // The host is already an invitee, so flagging that entry is enough and no
                    // extra row is added.
                    host.IsHost = true;
                    return;
                }

                // A host who is not on the invitation is shown as a synthesized first entry built
                // from the contact's name and first e-mail address.
                var deletedHost = new Invitee
                {
                    FirstName = contactHost.ContactFirstName,
                    LastName = contactHost.ContactLastName,
                    Email = new Email { EmailValue = contactHost.ContactEmails.FirstOrDefault() },
                    IsHost = true
                };

                // Insert alone changes the list but does not raise PresentPeopleCount or
                // IsPresentPeopleCollectionEmpty; reassigning through the property is what gives
                // the setter a chance to raise them.
                _presentPeople.Insert(0, deletedHost);
                PresentPeople = _presentPeople.ToObservableCollection();
            }
        }

        private void ResolveBookingComments(Booking booking)
        {
            CentreNotes = booking?.CentreNotes;
            ClientNotes = booking?.ClientNotes;

            // Taking the baselines from the properties just assigned makes the loaded notes count
            // as unchanged.
            _initalCentreNotes = CentreNotes;
            _initalClientNotes = ClientNotes;
        }

        private async void TelephoneExtensions_ValueChanged(object sender, IEnumerable<string> e)
        {
            await CalculateTotalBookingPrice().ConfigureAwait(false);
        }

        #endregion
        #region Commands

        /// <summary>
        /// Opens the upcoming bill for the booking's company and contact, after resolving both
        /// through three API lookups.
        /// </summary>
        private async Task ExecuteServiceCommandAsync()
        {
            if (Booking == null)
            {
                return;
            }

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // The company id resolves to an account id, which is then used to load the full
                // account data.
                var hostAccount = await ManagerService.GetAccountByTitanCompanyId(Booking?.CompanyId.ToString()).ConfigureAwait(false);
                var hostAccountData = await ManagerService.GetAccount(hostAccount?.Id).ConfigureAwait(false);
                var contactWithEmail = await ManagerService.GetContact(Booking?.ContactId).ConfigureAwait(false);

                // Busy is cleared before navigating or showing the error; the finally block clears
                // it again on every path.
                await SetIsBusy(false).ConfigureAwait(false);

                if (hostAccountData != null && contactWithEmail != null)
                {
                    // The customer context is saved before navigating so that the bill page can
                    // read the account and contact.
                    await NavigationService.SaveViewContext(new AccountContext(hostAccountData, contactWithEmail), ContextType.Customer).ConfigureAwait(false);

                    var parameters = new NavigationParameters { { "shortStayBooking", Booking } };
                    await NavigationService.NavigateAsync<UpcommingBillViewModel>(parameters).ConfigureAwait(false);
                }
                else
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("CompanyContactSelectionErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("CompanyContactSelectionErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Opens the payment page with a summary of the booking, always formatted with two decimal
        /// digits.
        /// </summary>
        private async Task ExecutePaymentCommandAsync()
        {
            var bookingContext = new BookingContext
            {
                Name = Booking?.Title,
                Description = Booking?.Description,
                Price = Booking.Price,
                Currency = Booking?.Currency,
                NumberOfDigits = 2,
                Icon = "thl-meeting-room",
                IsOneColumnVisible = true
            };

            var parameters = new NavigationParameters
            {
                { "bookingContext", bookingContext },
                { "contactId", Booking?.ContactId },
                { "bookingPaymentMethod", Booking?.BookingPaymentMethodId ?? 0 }
            };

            await NavigationService.NavigateAsync<PaymentDetailsViewModel>(parameters).ConfigureAwait(false);
        }

        private async Task ExecuteSubmitCommentCommandAsync()
        {
            try
            {
                // The booking's timestamp is sent with the notes, and a conflict the service
                // reports through an "UpdateConflict" message is shown below as a warning.
                var notes = new Notes
                {
                    NoteToClient = ClientNotes,
                    NoteToLocation = CentreNotes,
                    TimeStamp = Booking?.TimeStamp
                };

                await SetIsBusy(true).ConfigureAwait(false);
                // Uses its own token source, so SetCancellation does not cancel a comment save;
                // only the PollingTimeout expiry does.
                var commentCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(PollingTimeout));

                var submitCommentResult = await ManagerService.SaveComments(
                    Booking?.Id,
                    notes,
                    commentCancellationTokenSource.Token).ConfigureAwait(false);

                // An empty result is reported as earlier changes still being processed; the
                // baselines stay unchanged, so the submit button remains available.
                if (string.IsNullOrEmpty(submitCommentResult))
                {
                    await DialogService.DisplayMessage(
                        Translator.Translate("LblWarning"),
                        Translator.Translate("PreviousChangesBeingProcessed"),
                        Translator.Translate("Ok")).ConfigureAwait(false);

                    return;
                }

                await DialogService.DisplayMessage(
                    Translator.Translate("Success"),
                    Translator.Translate("BookingCommentsPostSuccess"),
                    Translator.Translate("Ok")).ConfigureAwait(false);

                // The saved notes become the new baselines; SetIsBusy in the finally block
                // re-evaluates the submit command, which then disables until the notes change
                // again.
                _initalCentreNotes = notes.NoteToLocation;
                _initalClientNotes = notes.NoteToClient;
                TelemetryService.TrackActionEvent(new AddCommentMeetingRoomTelemetryAction(Booking?.Id));
            }
            catch (TaskCanceledException timeoutEx)
            {
                // The timeout message is shown only while this page is still the current one; the
                // error is tracked either way.
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(
                        Translator.Translate("Timeout"),
                        Translator.Translate("BookingCommentsPostError"),
                        Translator.Translate("Ok")).ConfigureAwait(false);
                }

                Telemetry.TrackError(timeoutEx);
            }
            catch (Exception ex) when (ex.Message?.Contains("UpdateConflict") == true)
            {
                await DialogService.DisplayMessage(
                        Translator.Translate("LblWarning"),
                        Translator.Translate("PreviousChangesBeingProcessed"),
                        Translator.Translate("Ok")).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(
                        Translator.Translate("ErrorLabel"),
                        Translator.Translate("BookingCommentsPostError"),
                        Translator.Translate("Ok")).ConfigureAwait(false);
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Prepares the confirmation text for the current mode and shows the dialog, whose submit
        /// command performs the action.
        /// </summary>
        private async Task ExecuteContinueCommandAsync()
        {
            if (Booking.IsHostCheckedIn)
            {
                // Example: an end time of 17:30 produces the translated prefix followed by 17:30
                // in the configured time-span format.
                ConfirmationDialogWithDescriptionViewModel.Description = $"{Translator.Translate("BookingWillBeCheckedOutAt")}{BookingEndTime.Value.Value.ToString(_dateTimeFormatSource.GetFormat(DateTimeFormats.TimeSpan))}. ";

                // Telephone charges are mentioned only when the last price result reports a
                // positive amount.
                if (_checkOutPrice?.TelephoneChargeFees > decimal.Zero)
                {
                    ConfirmationDialogWithDescriptionViewModel.Description += $"\n{Translator.Translate("TelephoneChargesWillBeAdded")}{Booking.Currency.FormatValue(_checkOutPrice.TelephoneChargeFees, Booking.NumberOfDigits)}.";
                }

                // For checkout, a warning about possible price changes is shown and must be
                // dismissed before the confirmation dialog appears.
                await DialogService.DisplayMessage(
                    Translator.Translate("LblWarning"),
                    Translator.Translate("BookingCheckOutPriceMayChange"),
                    Translator.Translate("Ok")).ConfigureAwait(false);
            }
            else
            {
                ConfirmationDialogWithDescriptionViewModel.Description = Translator.Translate("HostArrivedDialogDescription");
            }

            NavigationService.TryDisplayDialogWithContent("thl-warning", Translator.Translate("PleaseConfirmTitle"), ConfirmationDialogWithDescriptionViewModel);
        }

        /// <summary>
        /// Sends the check-in with the picked start time, attendee count, notes and extensions,
        /// then returns to the booking list on success.
        /// </summary>
        private async Task ExecuteCheckInCommandAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // Cancels any pending price calculation and gives this request a fresh
                // PollingTimeout.
                SetCancellation();

                var nowTime = DateTime.UtcNow;
                // Combines today's UTC date with the picked time of day. Example: UTC date the
                // 10th with 09:30 picked gives the 10th at 09:30:00.
                var checkInTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, BookingStartTime.Value.Value.Hours, BookingStartTime.Value.Value.Minutes, BookingStartTime.Value.Value.Seconds);

                var bookingCheckinDto = new BookingCheckinDto
                {
                    ActualDelegates = ExpectedNumberOfPeople.Value,
                    CheckInDate = checkInTime,
                    NoteToClient = ClientNotes,
                    NoteToLocation = CentreNotes,
                    TelephoneExtensions = TelephoneExtensions?.Value?.ToObservableCollection()
                };

                var result = await ManagerService.BookingCheckIn(
                    Booking?.Id,
                    bookingCheckinDto,
                    _cancellationTokenSource.Token).ConfigureAwait(false);

                // Tracked whatever the outcome, as soon as the request returns.
                TelemetryService.TrackActionEvent(new CheckinMeetingRoomTelemetryAction(Booking?.Id, Booking?.InventoryId.ToString(CultureInfo.InvariantCulture), Booking?.BookingReference));

                if (result)
                {
                    await DialogService.DisplayMessage(
                        Translator.Translate("Success"),
                        Translator.Translate("MeetingRoomBookingCheckInSuccessMessage"),
                        Translator.Translate("Ok")).ConfigureAwait(false);

                    var parameters = new NavigationParameters { { "reloadBookings", true } };
                    // Goes back to the booking selection page and asks it to reload its bookings.
                    await NavigationService.NavigateBackToAsync<BookingSelectionViewModel>(parameters, true).ConfigureAwait(false);
                }
                else
                {
                    await DialogService.DisplayMessage(
                        Translator.Translate("ErrorLabel"),
                        Translator.Translate("MeetingRoomBookingCheckInErrorMessage"),
                        Translator.Translate("Ok")).ConfigureAwait(false);
                    // A false result has no exception of its own, so one is built from the
                    // translated error resource for tracking.
                    Telemetry.TrackError(new Exception(AppResources.MeetingRoomBookingCheckInErrorMessage));
                }
            }
            catch (TaskCanceledException timeoutEx)
            {
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(
                        Translator.Translate("Timeout"),
                        Translator.Translate("MeetingRoomBookingCheckInErrorMessage"),
                        Translator.Translate("Ok")).ConfigureAwait(false);
                }

                Telemetry.TrackError(timeoutEx);
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(
                    Translator.Translate("ErrorLabel"),
                    Translator.Translate("MeetingRoomBookingCheckInErrorMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);

                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends the checkout with the picked end time, notes, extensions and the fee from the last
        /// price result, asking for an invoice.
        /// </summary>
        private async Task ExecuteCheckOutCommandAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                SetCancellation();

                var nowTime = DateTime.UtcNow;
                // Same date rule as check-in: today's UTC date with the picked end time of day.
                var checkOutTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, BookingEndTime.Value.Value.Hours, BookingEndTime.Value.Value.Minutes, BookingEndTime.Value.Value.Seconds);

                var bookingCheckoutCommand = new BookingCheckoutCommand
                {
                    CheckOutDate = checkOutTime,
                    BookingId = Booking?.Id,
                    NoteToClient = ClientNotes,
                    NoteToLocation = CentreNotes,
                    RaiseInvoice = true,
                    AdditionalFee = _checkOutPrice?.AdditionalFees ?? decimal.Zero,
                    TelephoneExtensions = TelephoneExtensions?.Value?.ToObservableCollection()
                };

                var result = await ManagerService.BookingCheckOut(bookingCheckoutCommand, _cancellationTokenSource.Token).ConfigureAwait(false);

                TelemetryService.TrackActionEvent(new CheckoutMeetingRoomTelemetryAction(Booking?.Id, Booking?.InventoryId.ToString(CultureInfo.InvariantCulture), Booking?.BookingReference));

                // Only the exact string "Completed" counts as success; any other text is tracked
                // as the error message. A null result throws here and is handled by the general
                // catch.
                if (result.Equals("Completed"))
                {
                    var parameters = new NavigationParameters { { "reloadBookings", true } };
                    await NavigationService.NavigateBackToAsync<BookingSelectionViewModel>(parameters, true).ConfigureAwait(false);
                }
                else
                {
                    await DialogService.DisplayMessage(
                        Translator.Translate("ErrorLabel"),
                        Translator.Translate("MeetingRoomBookingCheckOutErrorMessage"),
                        Translator.Translate("Ok")).ConfigureAwait(false);

                    Telemetry.TrackError(new Exception(result));
                }
            }
            catch (TaskCanceledException timeoutEx)
            {
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(
                        Translator.Translate("Timeout"),
                        Translator.Translate("MeetingRoomBookingCheckOutErrorMessage"),
                        Translator.Translate("Ok")).ConfigureAwait(false);
                }

                Telemetry.TrackError(timeoutEx);
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(
                    Translator.Translate("ErrorLabel"),
                    Translator.Translate("MeetingRoomBookingCheckOutErrorMessage"),
                    Translator.Translate("Ok")).ConfigureAwait(false);

                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Check-in, check-out and price requests share one token source. Starting a check-in,
        /// check-out or price calculation cancels whichever of these is still pending. Each new
        /// source times out after
        /// PollingTimeout seconds.
        /// </summary>
        private void SetCancellation()
        {
            // The old source is cancelled before being disposed, so any request still running with
            // its token sees cancellation.
            if (_cancellationTokenSource != null && _cancellationTokenSource.Token.CanBeCanceled)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }

            _cancellationTokenSource = new CancellationTokenSource();
            // The timeout is set when the source is created, so it counts from the start of the
            // request.
            _cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(PollingTimeout));
        }

        /// <summary>
        /// Recomputes the checkout total for a checked-in host from the chosen end time and
        /// extensions; for a host not yet checked in it only clears the fee state.
        /// </summary>
        private async Task CalculateTotalBookingPrice()
        {
            try
            {
                SetCancellation();
                // Null disables Continue while the request runs. If this call is later cancelled
                // by a newer one, it stays null until that newer call finishes.
                HasAdditionalFeeError = null;
                IsTotalPriceChanging = true;

                if (!Booking.IsHostCheckedIn)
                {
                    // Before check-in no fee applies, so Continue depends on the start time and
                    // extensions alone.
                    HasAdditionalFeeError = false;
                    return;
                }

                // Only the end time's hours and minutes are sent; its seconds are ignored.
                _checkOutPrice = await ManagerService.GetCheckoutAdditionalFees(
                    Booking.Id,
                    BookingEndTime.Value.Value.Hours,
                    BookingEndTime.Value.Value.Minutes,
                    TelephoneExtensions.Value,
                    _cancellationTokenSource.Token);

                if (_checkOutPrice == null)
                {
                    // Marked as an error so Continue stays disabled until a later calculation
                    // succeeds.
                    HasAdditionalFeeError = true;
                    await DialogService.DisplayMessage(
                        Translator.Translate("ErrorLabel"),
                        Translator.Translate("CalculatePriceError"),
                        Translator.Translate("Ok"));
                    return;
                }

                HasAdditionalFeeError = false;
                // _checkOutPrice is already set, so the TotalPrice setter's HasAdditionalFee
                // notification reflects the new fees.
                TotalPrice = _checkOutPrice.TotalExcludingTax;
            }
            catch (TaskCanceledException)
            {
                // Ignore
            }
            catch (OperationCanceledException)
            {
                // Ignore
            }
            catch (Exception ex)
            {
                // Any failure other than cancellation blocks Continue and is both shown and
                // tracked.
                HasAdditionalFeeError = true;

                await DialogService.DisplayMessage(
                    Translator.Translate("ErrorLabel"),
                    Translator.Translate("CalculatePriceError"),
                    Translator.Translate("Ok"));

                Telemetry.TrackError(ex);
            }
            finally
            {
                // Runs on every path, including cancellation, so the price-changing indicator is
                // cleared when a call ends.
                IsTotalPriceChanging = false;
            }
        }

        #region Telephone extension command related

        private void OnTelephoneExtensionAdding(string newExtension)
        {
        }

        /// <summary>
        /// An empty value, or no extension field yet, is rejected; otherwise the field's own
        /// dependency rules decide whether the extension may be added.
        /// </summary>
        private bool CanAddExtension(string newExtension)
        {
            if (string.IsNullOrEmpty(newExtension) || TelephoneExtensions == null)
            {
                return false;
            }

            return TelephoneExtensions.ValidateDependency(newExtension);
        }

        #endregion

        #endregion
    }
}
