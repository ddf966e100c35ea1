/*
 * Drives the business lounge booking details screen. On forward navigation it reads the customer
 * and centre contexts from cache, then loads memberships, price, comments, extended contact data
 * and visit entitlements in parallel, keeps the membership that expires last, and recomputes the
 * total price. Continue is enabled only for a positive quantity; it checks whether the account is
 * blocked and the payment-card state, then shows a confirmation dialog. That dialog's submit
 * command builds and sends the check-in request and reports the outcome, while every busy-state
 * change refreshes the commands' CanExecute on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge
{
    public class BusinessLoungeBookingDetailsViewModel : BusinessLoungeBaseViewModel
    {
        /// <summary>
        /// Created on the first Continue and reused afterwards, so its submit command is bound only
        /// once.
        /// </summary>
        private ConfirmationDialogWithDescriptionViewModel _confirmationDialogWithDescriptionViewModel;
        private Membership _membership;
        /// <summary>
        /// Only the hours, minutes and seconds are used; at submit they are combined with the
        /// current UTC date.
        /// </summary>
        private TimeSpan _actualStartTime;
        /// <summary>
        /// Filled by LoadDataAsync; ExecuteContinueCommand reads its payment cards to decide
        /// whether to warn about payment.
        /// </summary>
        private Contact _contact;
        private NavigationItem _centerContext;

        public BusinessLoungeBookingDetailsViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IDialogService dialogService,
            IConfiguration configuration,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            Fenmetor.BribeTec.Common.Telemetry.ITelemetryService telemetryService)
            : base(
                  navigationService,
                  navigationStore,
                  managerService,
                  dialogService,
                  configuration,
                  translator,
                  telemetryService)
        {
            Title = Translator.Translate("BookingDetailsTitle");
            // CanExecuteContinue reads Quantity.Value, so the Continue button must be re-evaluated
            // each time the value changes.
            Quantity.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Quantity.Value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            };
            // Marks a quantity of zero or less as invalid, matching the guard in
            // CanExecuteContinue.
            Quantity.AddRule(new CompareToValidationRule<double> { Operation = Operation.MoreThan, ValueToCompare = 0, ValidationMessage = translator.Translate("BussinesLoungeQuantityValidationMessage") });
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.BusinessLoungeBookingDetailsView;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.BusinessLoungeCheckinProcess;

        public Membership Membership
        {
            get => _membership;
            set => SetProperty(ref _membership, value);
        }

        public TimeSpan ActualStartTime
        {
            get => _actualStartTime;
            set => SetProperty(ref _actualStartTime, value);
        }

        public NavigationItem CenterContext
        {
            get => _centerContext;
            set => SetProperty(ref _centerContext, value);
        }

        /// <summary>
        /// Null when there is no context or no associated contact; it is the key for every
        /// per-contact service call in LoadDataAsync.
        /// </summary>
        public string SelectedContactId => Context?.AssociatedContact?.Id;

        protected override bool CanExecuteContinue
        {
            get
            {
                // A quantity of 0 disables Continue whatever the base class allows.
                if (Quantity.Value <= 0)
                {
                    return false;
                }

                return base.CanExecuteContinue;
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // On back navigation the data already loaded is kept, so nothing is fetched again.
            if (navigationParameters.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            // Context must be set before LoadDataAsync, because SelectedContactId reads it.
            Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);
            CenterContext = await GetCachedContext(CategoryType.Centre).ConfigureAwait(false);
            await LoadDataAsync().ConfigureAwait(false);
        }

        public async Task ExecuteSubmitAsync()
        {
            await ExecuteSubmitCommandAsync();
        }

        public async Task ResolveLoungeMemberships(
            IEnumerable<MembershipDto> memberships,
            FreeVisits loungeVisits,
            BusinessLoungeFreeVisitInfo freeVisits)
        {
            // Sorting by newest expiry first makes FirstOrDefault pick the membership that expires
            // last; with two memberships, the later-expiring one becomes Membership.
            Memberships = memberships
                ?.OrderByDescending(x => x.ExpiryDate)
                .Select(x => Membership.FromDto(x))
                .ToObservableCollection();

            Membership = Memberships?.FirstOrDefault();

            // The expired notice is informational only; the method still goes on to store the
            // visit data.
            if (Membership.ExpireDate < DateTimeHelper.AsUtc(DateTime.Now))
            {
                await DialogService.DisplayMessage(Translator.Translate("Expired"), Translator.Translate("MembershipMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
            }

            // Stored whether or not entitlement data was returned.
            FreeVisitInfo = freeVisits;

            if (loungeVisits != null && Membership != null)
            {
                // Entitlement figures from the visits call overwrite the allowance and
                // remaining-visit values taken from the membership DTO.
                Membership.Allowance = loungeVisits.TotalEntitlement;
                Membership.RemainingVisits = loungeVisits.RemainingEntitlement;
            }
        }

        protected async Task LoadDataAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(true);

                // All six requests are started before any await so they run concurrently; if any
                // of them fails, WhenAll throws and control goes to the catch block.
                var getMembershipsTask = ManagerService.GetMembershipsByContactId(SelectedContactId);
                var getLoungePriceTask = GetBusinessLoungePrice();
                var getLoungeCommentsTask = GetComments();
                var getContactExtendedTask = ManagerService.GetContactExtended(SelectedContactId);
                var getLoungeVisitsTask = ManagerService.GetBusinessLoungeVisits(SelectedContactId);
                var getLoungeFreeVisitsTask = ManagerService.GetBusinessLoungeFreeVisitInfo(SelectedContactId);
                await Task.WhenAll(getMembershipsTask, getLoungePriceTask, getLoungeCommentsTask, getContactExtendedTask, getLoungeVisitsTask, getLoungeFreeVisitsTask).ConfigureAwait(false);
                // Reading Result here does not block, because WhenAll has already completed every
                // task.
                _contact = getContactExtendedTask.Result;

                // Memberships are resolved only when the list is non-empty; otherwise Membership
                // keeps its previous value.
                if (getMembershipsTask.Result?.Any() == true)
                {
                    await ResolveLoungeMemberships(getMembershipsTask.Result, getLoungeVisitsTask.Result, getLoungeFreeVisitsTask.Result).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Load failures are only logged; the user sees no message.
                Telemetry.TrackError(ex);
            }
            finally
            {
                // The price is recomputed even after a failure, so the total reflects whatever
                // data did load.
                await CalculateLoungeTotalPrice().ConfigureAwait(false);
                await SetIsBusy(false).ConfigureAwait(true);
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // ContinueWith with no options runs the continuation even when the base task faults,
            // so the commands are refreshed in every case.
            return base.SetIsBusy(busy).ContinueWith(
            task =>
            {
                // CanExecute changes raise UI events, so they are marshalled to the main thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    _confirmationDialogWithDescriptionViewModel?.SubmitCommand?.ChangeCanExecute();
                    ContinueCommand?.ChangeCanExecute();
                    MembershipCommand?.ChangeCanExecute();
                    PaymentCommand?.ChangeCanExecute();
                });
            });
        }

        protected override async Task ExecuteContinueCommand()
        {
            // Ensures the dialog exists before any early return, since the dialog is shown at the
            // end of this method.
            InitializeDialog();

            if (Context.SelectedAccount.IsBlocked)
            {
                await ShowAccountIsBlockedMessage(SelectedCentreLocation).ConfigureAwait(false);
                return;
            }

            // Treated as false when no centre location is selected.
            var isPspEnabled = SelectedCentreLocation?.HasPsp ?? false;
            // A card counts only if its ValidTo date is today or later; a card valid until today
            // counts, and a card with no ValidTo does not.
            var hasValidPayment = _contact?.PaymentCards?.Select(PaymentData.FromDto).Any(x => x.ValidTo.HasValue && x.ValidTo.Value.Date >= DateTime.Today.Date) ?? false;

            // Applies when there is no free visit, the location has PSP, and the contact has no
            // valid card: a mandatory-card location stops here, while any other location only
            // shows a warning and still reaches the confirmation dialog.
            if (!HasFreeVisit & isPspEnabled && !hasValidPayment)
            {
                var paymentRequired = SelectedCentreLocation?.Options?.ShortStayApiPaymentCardMandatory ?? false;
                if (paymentRequired)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("BusinessLoungeCardNeeded"), Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }
                else
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("NoPaymentCard"), Translator.Translate("Ok")).ConfigureAwait(false);
                }
            }

            // The dialog's submit command runs ExecuteSubmitAsync.
            NavigationService.TryDisplayDialogWithContent("]", Translator.Translate("PleaseConfirmTitle"), _confirmationDialogWithDescriptionViewModel);
        }

        protected override async Task ExecuteSubmitCommandAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                SetCancellation();

                var utcTime = DateTime.UtcNow;
                // Example: an ActualStartTime of 09:30:00 gives today's UTC date at 09:30:00.
                var checkinDateTime = new DateTime(utcTime.Year, utcTime.Month, utcTime.Day, ActualStartTime.Hours, ActualStartTime.Minutes, ActualStartTime.Seconds);
                BookingCheckinDto bookingCheckin = new BookingCheckinDto()
                {
                    ContactId = SelectedContactId,
                    CheckInDate = checkinDateTime,
                    AccountId = Context?.SelectedAccount.Id,
                    LocationNumber = int.Parse(CenterContext?.LocationNumber),
                    HasVariablePrice = true,
                    NumberOfVisitors = Convert.ToInt32(Quantity.Value),
                    VariablePrice = Amount,
                    ExtendedData = new List<Fenmetor.BribeTec.Common.Data.ExtendedData>(),
                };
                // When a host contact is found for the location, its credit-card contact id is
                // attached as an external reference.
                var host = await ManagerService.GetContactInfoForLocationById(bookingCheckin.LocationNumber, bookingCheckin.ContactId).ConfigureAwait(false);

                if (host != null)
                {
                    List<ExternalReference> externalReferenceIds = new List<ExternalReference>()
                    {
                        new ExternalReference()
                        {
                            SystemName = "Titan/Contact/ContactID",
                            Identifier = host.CreditCardContactId.ToString(),
                        },
                    };
                    bookingCheckin.ExternalReferenceIds = externalReferenceIds;
                }

                // The value is null when no membership was resolved.
                bookingCheckin.ExtendedData.Add(new ExtendedData { Key = "MembershipTypeId", Value = Membership?.MembershipTypeId.ToString() });

                // The confirmation dialog is closed before the check-in request is sent.
                await NavigationService.PopDialog().ConfigureAwait(false);
                string checkinError = await ManagerService.BusinessLoungeBookingCheckIn(bookingCheckin, CancellationToken).ConfigureAwait(false);
                if (string.IsNullOrEmpty(checkinError))
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("BusinessLoungeBookingCheckInErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    Telemetry.TrackError(new Exception(AppResources.BusinessLoungeBookingCheckInErrorMessage));
                }
                else
                {
                    // On this branch the check-in is recorded in telemetry, a success message is
                    // shown, and the user is taken back to the category screen.
                    TelemetryService.TrackActionEvent(new CheckinBusinessLoungeTelemetryAction(bookingCheckin?.ContactId, Membership?.MembershipTypeId.ToString(CultureInfo.InvariantCulture)));
                    await DialogService.DisplayMessage(Translator.Translate("Success"), Translator.Translate("BusinessLoungeBookingCheckInSuccessMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException ex)
            {
                // The timeout message is shown only if this page is still the current one; the
                // error is logged either way.
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(Translator.Translate("Timeout"), Translator.Translate("BusinessLoungeBookingCheckInErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                }

                Telemetry.TrackError(ex);
            }
            catch (Exception ex)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("BusinessLoungeBookingCheckInErrorMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                Telemetry.TrackError(ex);
            }
            finally
            {
                // Busy is cleared on every path, which re-enables the dialog's submit command and
                // the page commands.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private void InitializeDialog()
        {
            // Submit can run only while the page is not busy; SetIsBusy refreshes this command's
            // CanExecute so it follows the busy state.
            _confirmationDialogWithDescriptionViewModel = _confirmationDialogWithDescriptionViewModel ?? new ConfirmationDialogWithDescriptionViewModel(NavigationService, TelemetryEventId.BusinessLoungeCheckInConfirmationView)
            {
                SubmitCommand = new AsyncCommand(async () => await ExecuteSubmitAsync().ConfigureAwait(false), () => !IsBusy),
                Description = Translator.Translate("VisitorCheckInMessage"),
            };
        }
    }
}
