/*
 * Lists the current customer's bookings at the selected centre that offer one amend action, and
 * opens that action for the booking the user picks. On navigation, the "navigationItem"
 * parameter's NavigationId sets Action, and Action is then used to filter the loaded bookings, so
 * it must be set before loading. Order activities for the listed bookings are indexed by booking
 * id, so the notice command can show the latest activity's message. Continue either shows the full
 * cancellation confirmation, whose submit cancels the booking here, or reads the action's business
 * rules and navigates to the matching screen. Both commands are disabled while IsBusy is set,
 * through the SetIsBusy override.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.BreMetadata;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.NavigationMenuItemDescriptors;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.RequestToEarlyTerminate;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.BusinessRuleEngine;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.AmendAgreement;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
using Fenmetor.BribeTec.Common.Data.Service.Billing;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement
{
    /// <summary>
    /// Lists the customer's agreements that offer the action of the amend menu entry that opened
    /// it, and opens that action for the chosen agreement with its business rules. An agreement
    /// with an order activity shows a notice icon that opens the activity's message.
    /// </summary>
    public class SelectAgreementViewModel : BaseViewModel
    {
        /// <summary>
        /// Turns the business rule template into the typed metadata each target screen receives, in
        /// NavigateToActionAsync.
        /// </summary>
        private readonly IBreMetadataFactory _breMetadataFactory;
        /// <summary>
        /// Keyed by the PreviousBookingId of an activity's product instances and matched against
        /// Agreement.BookingId. It is rebuilt on every load and read by ExecuteShowNoticeAgreement.
        /// </summary>
        private readonly Dictionary<string, OrderActivity> _noticeActivities = new Dictionary<string, OrderActivity>();
        /// <summary>
        /// One dialog instance is reused; its Description is rewritten each time Continue is
        /// pressed for a full cancellation.
        /// </summary>
        private readonly ConfirmationDialogWithDescriptionViewModel _fullCancellationDialog;

        private ObservableCollection<Agreement> _agreements;
        private Agreement _selectedAgreement;
        /// <summary>
        /// Stays None until a navigation item is read. With None, the load keeps only agreements
        /// whose AvailableActions contain None.
        /// </summary>
        private AmendAgreementAction _action;

        public SelectAgreementViewModel(INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IToastMessageHelper toastMessageHelper,
            ITranslator translator,
            IDialogService dialogService,
            IBreMetadataFactory breMetadataFactory,
            ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, toastMessageHelper, translator, telemetryService, dialogService)
        {
            _breMetadataFactory = breMetadataFactory;
            Title = Translator.Translate("SelectAgreementTitle");
            Category = CategoryType.Customer;

            // Continue needs a selection and no work in progress; the SelectedAgreement setter and
            // SetIsBusy re-evaluate this condition.
            ContinueCommand = new AsyncCommand(ExecuteContinueAsync, () => SelectedAgreement != null && !IsBusy);
            ShowNoticeAgreementCommand = new Command<Agreement>(ExecuteShowNoticeAgreement);
            // The dialog's submit runs the cancellation itself and, like Continue, is blocked
            // while busy.
            _fullCancellationDialog = new ConfirmationDialogWithDescriptionViewModel(navigationService, TelemetryEventId.RequestFullCancelation)
            {
                Title = Translator.Translate("PleaseConfirmTitle"),
            };
            _fullCancellationDialog.SubmitCommand = new AsyncCommand(ExecuteFullCancellationAsync, () => !IsBusy);
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.SelectAgreement;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.AmendAgreement;

        public AsyncCommand ContinueCommand { get; }

        public ICommand ShowNoticeAgreementCommand { get; }

        /// <summary>
        /// The action of the menu entry, taken from its NavigationId.
        /// </summary>
        public AmendAgreementAction Action
        {
            get => _action;
            private set => SetProperty(ref _action, value);
        }

        public ObservableCollection<Agreement> Agreements
        {
            get => _agreements;
            set
            {
                // SetProperty returns true only on a real change, so IsAgreementsCollectionEmpty
                // is re-announced only then.
                if (SetProperty(ref _agreements, value))
                {
                    OnPropertyChanged(nameof(IsAgreementsCollectionEmpty));
                }
            }
        }

        /// <summary>
        /// A null list and an empty list both count as empty.
        /// </summary>
        public bool IsAgreementsCollectionEmpty => Agreements == null || !Agreements.Any();

        public Agreement SelectedAgreement
        {
            get => _selectedAgreement;
            set
            {
                if (SetProperty(ref _selectedAgreement, value))
                {
                    // Re-evaluating here enables Continue once a row is picked and disables it
                    // when a reload clears the selection.
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        public override async Task OnNavigatingToAsync(INavigationParameters navigationParameters)
        {
            await base.OnNavigatingToAsync(navigationParameters).ConfigureAwait(false);

            try
            {
                // The cached customer context supplies SelectedAccount and AssociatedContact,
                // which LoadAgreementsAsync and later steps read, so it is fetched first.
                Context = await GetCachedContext(CategoryType.Customer).ConfigureAwait(false);

                // If the parameter is missing, Action and NavigationItem keep their previous
                // values, which is None on a first visit.
                if (navigationParameters.TryGetValue("navigationItem", out NavigationItem navigationItem) && navigationItem != null)
                {
                    NavigationItem = navigationItem;
                    Action = GetAction(navigationItem.NavigationId);
                }

                // Loading comes after Action is set because the list is filtered by Action.
                await LoadAgreementsAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Failures here are only tracked; LoadAgreementsAsync shows its own error dialog
                // for its failures.
                await TelemetryService.TrackError(ex);
            }
        }

        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            // The list belongs to the chosen customer; without one there is nothing to amend.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                await NavigationService.NavigateBackToAsync<NavigationItemViewModel>().ConfigureAwait(false);
            }
        }

        protected override Task SetIsBusy(bool busy)
        {
            // ContinueWith runs once the base call has finished, whatever its outcome. It
            // refreshes both commands so their enabled state follows the new busy value.
            return base.SetIsBusy(busy).ContinueWith(_ =>
            {
                ContinueCommand?.ChangeCanExecute();
                _fullCancellationDialog.SubmitCommand?.ChangeCanExecute();
            });
        }

        /// <summary>
        /// Maps each menu descriptor's NavigationId constant to its action; any other id gives
        /// None.
        /// </summary>
        private static AmendAgreementAction GetAction(int navigationId)
        {
            switch (navigationId)
            {
                case AmendUpcomingRenewalPriceNavigationItemDescriptor.NavigationId:
                    return AmendAgreementAction.AmendUpcomingRenewalPrice;
                case AmendUpcomingRenewalNavigationItemDescriptor.NavigationId:
                    return AmendAgreementAction.AmendUpcomingRenewal;
                case AmendRecentRenewalNavigationItemDescriptor.NavigationId:
                    return AmendAgreementAction.AmendRecentRenewal;
                case RenewRecentTerminationNavigationItemDescriptor.NavigationId:
                    return AmendAgreementAction.RenewRecentTermination;
                case MoveWithinThisCenterNavigationItemDescriptor.NavigationId:
                    return AmendAgreementAction.MoveWithinThisCentre;
                case MoveToAnotherCenterNavigationItemDescriptor.NavigationId:
                    return AmendAgreementAction.MoveToAnotherCentre;
                case ChangeProductNavigationItemDescriptor.NavigationId:
                    return AmendAgreementAction.ChangeProduct;
                case UpgradeDowngradeProductNavigationItemDescriptor.NavigationId:
                    return AmendAgreementAction.UpgradeDowngradeProduct;
                case RequestToEarlyTerminateNavigationItemDescriptor.NavigationId:
                    return AmendAgreementAction.RequestToEarlyTerminate;
                case RequestFullCancelationNavigationItemDescriptor.NavigationId:
                    return AmendAgreementAction.RequestFullCancellation;
                default:
                    return AmendAgreementAction.None;
            }
        }

        /// <summary>
        /// Loads the customer's bookings at the centre in context, keeps those that offer the
        /// action, and marks the ones an order activity refers to.
        /// </summary>
        private async Task LoadAgreementsAsync()
        {
            // Without an account there is nothing to search, and busy state is left untouched.
            if (string.IsNullOrEmpty(Context?.SelectedAccount?.Id))
            {
                return;
            }

            await SetIsBusy(true).ConfigureAwait(false);
            try
            {
                // Clearing the selection first keeps a row from an earlier list from staying
                // selected, and disables Continue.
                SelectedAgreement = null;
                // A null centre passes a null location number to the search.
                var bookings = await ManagerService.SearchCustomerBookings(SelectedCentreLocation?.LocationNumber,
                    Context.AssociatedContact?.Id, Context.SelectedAccount.Id).ConfigureAwait(false);
                // A null search result becomes an empty list. Null conversions and agreements
                // without the action are dropped by the == true test, and the rest are sorted by
                // start, earliest first.
                var agreements = bookings?.Select(Agreement.FromDto)
                    .Where(agreement => agreement?.AvailableActions?.Contains(Action) == true)
                    .OrderBy(agreement => agreement.StartDateTime)
                    .ToList() ?? new List<Agreement>();

                // Cleared before the emptiness check, so an empty list leaves no notices from an
                // earlier load.
                _noticeActivities.Clear();
                if (agreements.Any())
                {
                    // One request fetches the activities of every listed booking at once.
                    var activities = await ManagerService.GetOrderActivities(agreements.Select(a => a.BookingId).ToArray()).ConfigureAwait(false);
                    // Sorting by CreateDate, oldest first, lets later activities overwrite earlier
                    // ones. For example, if activities A (older) and B (newer) both name booking
                    // 7, key 7 ends up holding B.
                    foreach (var activity in activities?.Select(OrderActivity.FromDto).Where(a => a != null).OrderBy(a => a.CreateDate)
                                             ?? Enumerable.Empty<OrderActivity>())
                    {
                        // The latest activity of a booking wins.
                        foreach (var instance in activity.ProductInstances?.Where(p => !string.IsNullOrEmpty(p?.PreviousBookingId)) ?? Enumerable.Empty<ProductInstance>())
                        {
                            _noticeActivities[instance.PreviousBookingId] = activity;
                        }
                    }

                    foreach (var agreement in agreements)
                    {
                        // Only bookings named as a PreviousBookingId by some activity get the
                        // notice icon.
                        agreement.IsNoticeVisible = _noticeActivities.ContainsKey(agreement.BookingId);
                    }
                }

                // Assigning a new collection goes through the setter, which also re-announces
                // IsAgreementsCollectionEmpty.
                Agreements = new ObservableCollection<Agreement>(agreements);
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // Runs after success, failure or the error dialog, so commands are always
                // re-enabled.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        private void ExecuteShowNoticeAgreement(Agreement agreement)
        {
            // Nothing is shown for a row without a booking id or without a stored activity.
            if (agreement?.BookingId == null || !_noticeActivities.TryGetValue(agreement.BookingId, out var activity))
            {
                return;
            }

            // The dialog shows the message of the activity kept for this booking, which is the
            // latest one by CreateDate.
            var dialogViewModel = new NoticeAgreementDialogViewModel { Message = activity.DisplayMessage };
            NavigationService.TryDisplayDialogWithContent("thl-warning", Translator.Translate("InfoLabel"), dialogViewModel);
        }

        /// <summary>
        /// Reads the business rules of the action for the chosen agreement and opens the action's
        /// screen with them; a virtual office renews through its CRM screens. Full cancellation
        /// has no screen: it asks for confirmation and cancels here.
        /// </summary>
        private async Task ExecuteContinueAsync()
        {
            // The selection is read once, so the rest of the method works on one agreement even if
            // the selection changes while awaiting.
            var agreement = SelectedAgreement;
            if (agreement == null)
            {
                return;
            }

            // Full cancellation is handled before busy is set and before any rules are read; it
            // has no target screen.
            if (Action == AmendAgreementAction.RequestFullCancellation)
            {
                // Dates use FormatDate. With no associated contact, the email part of the text is
                // left blank.
                _fullCancellationDialog.Description =
                    $"Please confirm you want to fully cancel the following {agreement.ProductTypeName}:\n{agreement.Title} - {FormatDate(agreement.StartDateTime)} - {FormatDate(agreement.EndDateTime)}\nAn email will be sent to {Context?.AssociatedContact?.Email}";
                // Only the dialog is shown here; the cancellation runs when the dialog's submit
                // command fires.
                NavigationService.TryDisplayDialogWithContent("thl-warning", Translator.Translate("PleaseConfirmTitle"), _fullCancellationDialog);
                return;
            }

            await SetIsBusy(true).ConfigureAwait(false);
            try
            {
                // A null template stops the flow with a message, and the finally block still
                // clears busy.
                var template = await ManagerService.GetAmendAgreementBusinessRules(agreement, Action).ConfigureAwait(false);
                if (template == null)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("NoBusinessRulesMessage"), Translator.Translate("Ok")).ConfigureAwait(false);
                    return;
                }

                // These parameters go to every target screen; "contact" may be null.
                var navigationParameters = new NavigationParameters
                {
                    { "action", Action },
                    { "agreement", agreement },
                    { "contact", Context?.AssociatedContact },
                };

                // Virtual office is recognised by comparing ProductTypeId with the VirtualOffice
                // product type value.
                var isVirtualOffice = agreement.ProductTypeId == (int)Fenmetor.BribeTec.Common.Data.ProductType.VirtualOffice;
                // Each guarded virtual office case must come before the unguarded case of the same
                // action. None and RequestFullCancellation match no case, so no navigation happens
                // for them.
                switch (Action)
                {
                    case AmendAgreementAction.AmendUpcomingRenewalPrice:
                        await NavigateToActionAsync<AmendUpcomingRenewalPriceViewModel, BreAmendUpcomingRenewalPriceMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                    case AmendAgreementAction.AmendUpcomingRenewal when isVirtualOffice:
                        await NavigateToActionAsync<AmendUpcomingRenewalCrmViewModel, BreAmendUpcomingRenewalCrmMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                    case AmendAgreementAction.AmendUpcomingRenewal:
                        await NavigateToActionAsync<AmendUpcomingRenewalViewModel, BreAmendUpcomingRenewalMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                    case AmendAgreementAction.AmendRecentRenewal when isVirtualOffice:
                        await NavigateToActionAsync<AmendRecentRenewalCrmViewModel, BreAmendRecentRenewalCrmMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                    case AmendAgreementAction.AmendRecentRenewal:
                        await NavigateToActionAsync<AmendRecentRenewalViewModel, BreAmendRecentRenewalMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                    case AmendAgreementAction.RenewRecentTermination when isVirtualOffice:
                        await NavigateToActionAsync<RenewRecentTerminationCrmViewModel, BreRenewRecentTerminationCrmMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                    case AmendAgreementAction.RenewRecentTermination:
                        await NavigateToActionAsync<RenewRecentTerminationViewModel, BreRenewRecentTerminationMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                    // The menu maps this entry to MoveWithinThisCentre, but the page is opened
                    // with its "action" parameter replaced.
                    case AmendAgreementAction.MoveWithinThisCentre:
                        // The move page runs as the Move action: that is the action it warns about
                        // before the order is saved.
                        navigationParameters.Update("action", AmendAgreementAction.Move);
                        await NavigateToActionAsync<MoveWithinThisCentreViewModel, BreMoveWithinThisCentreMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                    case AmendAgreementAction.MoveToAnotherCentre:
                        // The centre picker hands these parameters on to the detail screen.
                        await NavigateToActionAsync<MoveToAnotherCentrePickerViewModel, BreMoveToAnotherCentreMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                    case AmendAgreementAction.ChangeProduct:
                        await NavigateToActionAsync<ChangeProductViewModel, BreChangeProductMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                    case AmendAgreementAction.UpgradeDowngradeProduct:
                        await NavigateToActionAsync<UpgradeDowngradeProductViewModel, BreUpgradeDowngradeProductMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                    case AmendAgreementAction.RequestToEarlyTerminate:
                        await NavigateToActionAsync<RequestToEarlyTerminateViewModel, BreRequestToEarlyTerminateMetadata>(template, navigationParameters).ConfigureAwait(false);
                        break;
                }
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"), Translator.Translate("ErrorOccurred"), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// When the rules name an order already raised for the agreement, that order is loaded so
        /// the action updates it instead of creating another.
        /// </summary>
        private async Task NavigateToActionAsync<TViewModel, TMetadata>(BreTemplateDto template, NavigationParameters navigationParameters)
            where TViewModel : IViewModel
            where TMetadata : BreMetadataBase
        {
            // The metadata is added to the shared parameters under "breMetadata" before any order
            // lookup.
            var breMetadata = _breMetadataFactory.CreateMetadata<TMetadata>(template);
            navigationParameters.Add("breMetadata", breMetadata);

            // Only metadata derived from BreAmendAgreementBaseMetadata carries OrderId; any other
            // metadata gives null and skips the fetch.
            var orderId = (breMetadata as BreAmendAgreementBaseMetadata)?.OrderId?.CurrentValue;
            if (!string.IsNullOrEmpty(orderId))
            {
                var order = await ManagerService.GetOrderById(orderId).ConfigureAwait(false);
                // If the order is not found, navigation still goes ahead, just without an "order"
                // parameter.
                if (order != null)
                {
                    navigationParameters.Add("order", order);
                }
            }

            await NavigationService.NavigateAsync<TViewModel>(navigationParameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Cancels the chosen agreement in full from the day after today, with the first full
        /// cancellation reason of its product, on the customer's behalf.
        /// </summary>
        private async Task ExecuteFullCancellationAsync()
        {
            // The agreement is read before the try so the catch blocks can put its title in their
            // messages.
            var agreement = SelectedAgreement;
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // The confirmation dialog is closed before the service calls start.
                await NavigationService.PopDialog().ConfigureAwait(false);

                // Only the first reason returned is used. Its Id must parse as an integer,
                // otherwise the generic catch shows the cancellation error.
                var terminationReasons = await ManagerService.GetTerminationReasons(agreement.ProductTypeId, true, false).ConfigureAwait(false);
                if (!int.TryParse(terminationReasons?.FirstOrDefault()?.Id, out var terminationReasonId))
                {
                    throw new Exception("No reason for full cancellation is available");
                }

                // TerminationDate is tomorrow's local date. NoticeDate is today, passed through
                // DateTimeHelper.AsUtc, so a request made on day D terminates on D+1 with notice
                // given on D.
                var terminationPayload = new BookingTerminationDto
                {
                    BookingId = agreement.BookingId,
                    TerminationTypeId = (int)TerminationType.FullCancellation,
                    TerminationReasonId = terminationReasonId,
                    TerminationInitiatorId = (int)TerminationInitiator.Customer,
                    TerminationDate = DateTime.Today.AddDays(1),
                    NoticeDate = DateTimeHelper.AsUtc(DateTime.Today)
                };

                // Cancelling takes two steps: prepare returns a termination, then confirm submits
                // it. A null termination or a false confirmation throws, and the generic catch
                // turns that into the error message.
                var termination = await ManagerService.PrepareBookingTermination(terminationPayload, CancellationToken.None).ConfigureAwait(false);
                if (termination == null || !await ManagerService.ConfirmBookingTermination(termination, CancellationToken.None).ConfigureAwait(false))
                {
                    throw new Exception("Full cancellation of booking " + agreement.BookingId + " failed");
                }

                // Telemetry is sent only after the confirmation has succeeded, with the reason id
                // written in invariant form.
                TelemetryService.TrackActionEvent(new SubmitFullCancellationTelemetryAction(agreement.BookingId,
                    terminationReasonId.ToString(CultureInfo.InvariantCulture)));
                await DialogService.DisplayMessage(Translator.Translate("Success"),
                    string.Format(Translator.Translate("CancelAgreementSuccessMessage"), agreement.Title), Translator.Translate("Ok")).ConfigureAwait(false);
                // On success the user returns to the navigation menu instead of staying on the
                // list.
                await NavigationService.NavigateBackTo<NavigationItemViewModel>().ConfigureAwait(false);
            }
            catch (TaskCanceledException timeoutException)
            {
                // A TaskCanceledException from these calls gets the timeout message. This catch
                // must stay before the Exception catch, because TaskCanceledException derives from
                // Exception.
                await TelemetryService.TrackError(timeoutException);
                await DialogService.DisplayMessage(Translator.Translate("Timeout"),
                    string.Format(Translator.Translate("CancelAgreementTimeOutMessage"), agreement?.Title), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                await TelemetryService.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                    string.Format(Translator.Translate("CancelAgreementErrorMessage"), agreement?.Title), Translator.Translate("Ok")).ConfigureAwait(false);
            }
            finally
            {
                // Busy is cleared on every path, which re-enables Continue and the dialog's
                // submit.
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Dates are formatted with the DateTime format that the format source factory provides.
        /// </summary>
        private static string FormatDate(DateTime date) => date.ToString(FormatSourceFactoryProvider.Factory.GetFormatSource<DateTime>().GetFormat());
    }
}
