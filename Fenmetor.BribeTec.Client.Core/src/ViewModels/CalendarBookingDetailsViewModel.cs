/*
 * Shows one calendar booking passed in by navigation, lets the user edit and save its client and
 * centre notes, and opens payment details for it. OnNavigatingToAsync stores the booking, copies
 * its notes into editable properties with matching baselines, then loads the booking's contact.
 * The display properties are computed on each read from the booking and contact. Their setters
 * raise change events for the values that depend on them, so bindings refresh. Saving sends both
 * notes under a fresh time-limited cancellation token. Only a successful reply moves the
 * baselines, which is what turns CanSaveNotes off again.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics.Events;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class CalendarBookingDetailsViewModel : BaseViewModel
    {
        private readonly IFormatSource _dateTimeFormatSource;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Room types counted as short-term; IsShortTerm checks the booking's RoomType against this
        /// list.
        /// </summary>
        private readonly int[] _shortTermProductTypeIds = { 3000, 8000, 14000 };

        private Booking _selectedBooking;
        private Contact _contact;
        private TelemetryRootEventId _telemetryRootEventId;
        private string _clientNotes;
        private string _centreNotes;
        /// <summary>
        /// Notes as last loaded or saved; CanSaveNotes compares the current notes with these to
        /// detect an edit.
        /// </summary>
        private string _initalClientNotes;
        private string _initalCentreNotes;
        /// <summary>
        /// Replaced on every save by SetCancellation; its token limits how long SaveComments may
        /// run.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public CalendarBookingDetailsViewModel(INavigationService navigationService,
                                               INavigationStore navigationStore,
                                               IApiService managerService,
                                               IToastMessageHelper toastMessageHelper,
                                               IFormatSourceFactory formatSourceFactory,
                                               IConfiguration configuration,
                                               ITranslator translatorService,
                                               ITelemetryService telemetryService,
                                               IDialogService dialogService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translatorService, telemetryService, dialogService)
        {
            Title = Translator.Translate("BookingDetailsTitle");
            _dateTimeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();
            _configuration = configuration;

            CloseCommand = new Command(() => ExecuteCloseCommand().ConfigureAwait(false));
            PaymentCommand = new Command(async () => await ExecutePaymentCommandAsync().ConfigureAwait(false));
            OptionalCommand = new Command(async () => await ExecuteOptionalCommandAsync().ConfigureAwait(false));
            SaveNotesCommand = new Command(async () => await ExecuteSaveNotesCommandAsync().ConfigureAwait(false));
        }

        public Command CloseCommand { get; private set; }

        public Command PaymentCommand { get; }

        public Command OptionalCommand { get; }

        public Command SaveNotesCommand { get; }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ScreenThirdPartyBookingDetails;

        public override TelemetryRootEventId TelemetryRootEventId => _telemetryRootEventId;

        public Booking SelectedBooking
        {
            get => _selectedBooking;
            set
            {
                // Only a real change raises events for the computed titles and dates that read
                // from the booking.
                if (SetProperty(ref _selectedBooking, value))
                {
                    OnPropertyChanged("CompanyTitle");
                    OnPropertyChanged("IsShortTerm");
                    OnPropertyChanged("InventoryTitle");
                    OnPropertyChanged("StartDate");
                    OnPropertyChanged("EndDate");
                }
            }
        }

        public bool IsShortTerm
        {
            // With no booking the compared value is null and matches no id, so the result is
            // false.
            get => _shortTermProductTypeIds.Any(x => x == SelectedBooking?.RoomType);
        }

        public Contact Contact
        {
            get => _contact;
            set
            {
                if (SetProperty(ref _contact, value))
                {
                    // CompanyTitle includes the contact's name, so it is refreshed whenever the
                    // contact changes.
                    OnPropertyChanged("CompanyTitle");
                }
            }
        }

        public string CompanyTitle
        {
            get
            {
                if (SelectedBooking == null)
                {
                    return string.Empty;
                }

                if (Contact == null)
                {
                    return SelectedBooking.CompanyName;
                }

                // For example, company "Acme" with contact Ann Lee gives "Acme (Ann Lee)".
                return $"{SelectedBooking.CompanyName} ({Contact?.FirstName} {Contact?.LastName})";
            }
        }

        public string InventoryTitle
        {
            get
            {
                if (SelectedBooking == null)
                {
                    return string.Empty;
                }

                if (IsShortTerm)
                {
                    // Short-term bookings add the start and end times in the time format, e.g.
                    // "Room 4 (09:00 - 10:30)"; other bookings show the description alone.
                    return $"{SelectedBooking.InventoryDescription} ({StartDate.Value.ToString(_dateTimeFormatSource.GetFormat(DateTimeFormats.Time))} - {EndDate.Value.ToString(_dateTimeFormatSource.GetFormat(DateTimeFormats.Time))})";
                }

                return $"{SelectedBooking.InventoryDescription}";
            }
        }

        public int NotesCount
        {
            get
            {
                // Counts how many of the two notes hold non-whitespace text, from 0 to 2.
                if (!string.IsNullOrWhiteSpace(ClientNotes) && !string.IsNullOrWhiteSpace(CentreNotes))
                {
                    return 2;
                }
                else if ((!string.IsNullOrWhiteSpace(ClientNotes) || !string.IsNullOrWhiteSpace(CentreNotes)))
                {
                    return 1;
                }

                return 0;
            }
        }

        public DateTime? StartDate
        {
            get
            {
                if (SelectedBooking == null)
                {
                    return null as DateTime?;
                }

                // The actual start is used unless it is null or DateTime.MinValue, which is
                // treated as unset; otherwise the booked start is used.
                return SelectedBooking?.ActualStartDate != null && SelectedBooking?.ActualStartDate != DateTime.MinValue
                    ? SelectedBooking.ActualStartDate
                    : SelectedBooking.StartDate;
            }
        }

        public DateTime? EndDate
        {
            get
            {
                if (SelectedBooking == null)
                {
                    return null as DateTime?;
                }

                // Same rule as StartDate: the actual end is used unless it is null or MinValue.
                return SelectedBooking?.ActualEndDate != null && SelectedBooking?.ActualEndDate != DateTime.MinValue
                   ? SelectedBooking.ActualEndDate
                   : SelectedBooking.EndDate;
            }
        }

        public string ClientNotes
        {
            get
            {
                return _clientNotes;
            }

            set
            {
                if (SetProperty(ref _clientNotes, value))
                {
                    OnPropertyChanged(nameof(ClientNotes));
                    // Both NotesCount and CanSaveNotes depend on this note, so they are raised
                    // with it.
                    OnPropertyChanged("NotesCount");
                    OnPropertyChanged("CanSaveNotes");
                }
            }
        }

        public string CentreNotes
        {
            get
            {
                return _centreNotes;
            }

            set
            {
                if (SetProperty(ref _centreNotes, value))
                {
                    OnPropertyChanged(nameof(CentreNotes));
                    OnPropertyChanged("NotesCount");
                    OnPropertyChanged("CanSaveNotes");
                }
            }
        }

        public bool CanSaveNotes
        {
            get
            {
                // A note counts as edited only if it is non-blank and differs from its baseline,
                // so clearing a note to blank never enables saving. Saving is also blocked while
                // busy. Example: baseline "a" and current "b" enables it; current "" does not.
                return ((!string.IsNullOrWhiteSpace(ClientNotes) && !ClientNotes.Equals(_initalClientNotes)) || (!string.IsNullOrWhiteSpace(CentreNotes) && !CentreNotes.Equals(_initalCentreNotes))) && !IsBusy;
            }
        }

        private int PollingTimeout
        {
            get
            {
                // The configured value is in seconds because SetCancellation passes it to
                // TimeSpan.FromSeconds.
                string timeout = _configuration.GetString("jobStatusPollingTimeout");

                // A missing or non-numeric value such as "abc" falls back to 60 seconds.
                return int.TryParse(timeout, out int value) ? value : 60;
            }
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters);

            // The root telemetry id is kept only when the caller supplies it; otherwise the field
            // keeps its default.
            if (navigationParameters.TryGetValue("rootScreenId", out TelemetryRootEventId rootScreenId))
            {
                _telemetryRootEventId = rootScreenId;
            }

            // Failures while loading context, booking or contact are tracked and swallowed, so the
            // screen still opens with whatever was set before the failure.
            try
            {
                Context = await GetCachedContext(CategoryType.VirtualReception).ConfigureAwait(false);

                if (navigationParameters.TryGetValue("booking", out Booking booking))
                {
                    SelectedBooking = booking;
                    // The notes are resolved before the contact call, so they are already shown if
                    // GetContact throws.
                    ResolveBookingNotes();
                    // The contact is fetched by the booking's ContactId, so this has to follow the
                    // assignment of SelectedBooking.
                    Contact = await ManagerService.GetContact(SelectedBooking.ContactId).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                TelemetryService.TrackError(ex);
            }
        }

        private async Task ExecuteCloseCommand()
        {
            try
            {
                // If this navigation throws ArgumentException, the same navigation is attempted
                // once more in the catch block.
                await NavigationService.NavigateBackTo<InventoryCalendarViewModel>().ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                await NavigationService.NavigateBackTo<InventoryCalendarViewModel>().ConfigureAwait(false);
            }
        }

        private async Task ExecuteSaveNotesCommandAsync()
        {
            // The booking's timestamp is sent with the notes.
            var notes = new Notes
            {
                NoteToClient = ClientNotes,
                NoteToLocation = CentreNotes,
                TimeStamp = SelectedBooking?.TimeStamp
            };

            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                SetCancellation();

                var submitCommentResult = await ManagerService.SaveComments(SelectedBooking?.Id, notes, _cancellationTokenSource.Token).ConfigureAwait(false);

                // An empty or null reply is reported as earlier changes still being processed; the
                // baselines stay unchanged, so the user can retry.
                if (string.IsNullOrEmpty(submitCommentResult))
                {
                    await DialogService.DisplayMessage(Translator.Translate("LblWarning"), Translator.Translate("PreviousChangesBeingProcessed"), Translator.Translate("Ok")).ConfigureAwait(false);

                    return;
                }

                await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("BookingCommentsPostSuccess"), Translator.Translate("Ok")).ConfigureAwait(false);

                // Moving the baselines to the saved text makes CanSaveNotes false once it is
                // raised in the finally block.
                _initalCentreNotes = notes.NoteToLocation;
                _initalClientNotes = notes.NoteToClient;

                TelemetryService.TrackActionEvent(new AddCommentBookingTelemetryAction(SelectedBooking?.Id));
            }
            catch (TaskCanceledException timeoutEx)
            {
                // A timeout comes from the token set up in SetCancellation. Its dialog appears
                // only if this view model is still the current screen, but the error is tracked
                // either way.
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(Translator.Translate("Timeout"), Translator.Translate("BookingCommentsPostError"), Translator.Translate("Ok")).ConfigureAwait(false);
                }

                TelemetryService.TrackError(timeoutEx);
            }
            catch (Exception ex)
            {
                // A message containing "UpdateConflict" gets the same warning as an empty reply
                // and returns without tracking an error.
                if (ex.Message != null && ex.Message.Contains("UpdateConflict"))
                {
                    await DialogService.DisplayMessage(Translator.Translate("LblWarning"), Translator.Translate("PreviousChangesBeingProcessed"), Translator.Translate("Ok")).ConfigureAwait(false);

                    return;
                }

                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("BookingCommentsPostError"), Translator.Translate("Ok")).ConfigureAwait(false);
                TelemetryService.TrackError(ex);
            }
            finally
            {
                // CanSaveNotes depends on IsBusy, so it is raised again after the busy flag is
                // cleared.
                await SetIsBusy(false).ConfigureAwait(false);
                OnPropertyChanged("CanSaveNotes");
            }
        }

        private async Task ExecutePaymentCommandAsync()
        {
            // The payment screen receives the same company and inventory titles that this screen
            // displays.
            var bookingContext = new BookingContext
            {
                Name = CompanyTitle,
                Currency = SelectedBooking.Currency,
                NumberOfDigits = SelectedBooking.NumberOfDigits,
                Description = InventoryTitle,
                Price = SelectedBooking.Price,
                Icon = "thl-meeting-room",
                IsOneColumnVisible = true
            };

            var parameters = new NavigationParameters
            {
                { "bookingContext", bookingContext },
                { "contactId", SelectedBooking.ContactId },
                { "bookingPaymentMethod", SelectedBooking.BookingPaymentMethodId },
                { "telemetryRootEventId", TelemetryRootEventId }
            };

            await NavigationService.NavigateAsync<PaymentDetailsViewModel>(parameters).ConfigureAwait(false);
        }

        private async Task ExecuteOptionalCommandAsync()
        {
        }

        private void ResolveBookingNotes()
        {
            // Setting the properties raises NotesCount and CanSaveNotes. The baselines are then
            // copied, so freshly loaded notes count as unedited.
            ClientNotes = SelectedBooking?.ClientNotes;
            CentreNotes = SelectedBooking?.CentreNotes;
            _initalClientNotes = ClientNotes;
            _initalCentreNotes = CentreNotes;
        }

        private void SetCancellation()
        {
            // Any earlier source is cancelled and disposed first, so an earlier save still running
            // is cancelled.
            if (_cancellationTokenSource != null && _cancellationTokenSource.Token.CanBeCanceled)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }

            _cancellationTokenSource = new CancellationTokenSource();
            // The new token cancels itself after PollingTimeout seconds; with the default that is
            // 60 seconds.
            _cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(PollingTimeout));
        }
    }
}
