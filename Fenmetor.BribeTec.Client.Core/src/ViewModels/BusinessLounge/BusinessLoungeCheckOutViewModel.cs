/*
 * Shows one business lounge visit for check-out and carries out the check-out. On navigation it
 * reads the selected visit and builds a contact and account context from it. It also fills the
 * displayed time, membership type, memberships, quantity, price and total. Continue opens a
 * confirmation dialog whose submit calls the check-out service and, on success, returns to the
 * category screen. The service command instead loads the account and contact, saves them as the
 * customer context and opens billing. Every long step toggles IsBusy, and the SetIsBusy override
 * re-evaluates each command's CanExecute so buttons follow that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Helpers;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using Fenmetor.BribeTec.Diagnostics;
using Fenmetor.BribeTec.Diagnostics.Events;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge
{
    /// <summary>
    /// Adds visit-specific loading, check-out submission and the confirmation flow to the shared
    /// lounge base view model.
    /// </summary>
    public class BusinessLoungeCheckOutViewModel : BusinessLoungeBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Formatter obtained for DateTime in the constructor; used only to turn the visit's
        /// check-in date into a time string.
        /// </summary>
        private readonly IFormatSource _timeFormatSource;
        /// <summary>
        /// Set only from the navigation parameter and read by the submit path for the service call
        /// and telemetry ids; stays null if the view was opened without that parameter.
        /// </summary>
        private BusinessLoungeVisit _businessLoungeVisit;
        private string _membershipType;
        private decimal _amount;
        private decimal _quantity;
        private decimal _total;
        private string _startTime;
        private NavigationItem _centerContext;

        #endregion

        #region Constructors

        public BusinessLoungeCheckOutViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IDialogService dialogService,
            IConfiguration configuration,
            IFormatSourceFactory formatSourceFactory,
            ITranslator translatorService,
            ITelemetryService telemetryService)
            : base(navigationService,
                navigationStore,
                managerService,
                dialogService,
                configuration,
                translatorService,
                telemetryService)
        {
            Title = Translator.Translate("BookingDetailsTitle");
            _timeFormatSource = formatSourceFactory.GetFormatSource<DateTime>();
        }

        #endregion

        #region Overrides

        public override Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryEventId TelemetryEventId => TelemetryEventId.BusinessLoungeCheckOut;

        public override Fenmetor.BribeTec.Common.TelemetryEvents.TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.Home;

        #endregion

        #region Properties

        /// <summary>
        /// Created lazily on the first continue and then reused, so the same dialog instance and
        /// submit command serve every later confirmation.
        /// </summary>
        public ConfirmationDialogWithDescriptionViewModel ConfirmationDialog { get; protected set; }

        public string MembershipType
        {
            get => _membershipType;
            set => SetProperty(ref _membershipType, value);
        }

        public NavigationItem CenterContext
        {
            get => _centerContext;
            set => SetProperty(ref _centerContext, value);
        }

        public decimal Amount
        {
            get => _amount;
            set => SetProperty(ref _amount, value);
        }

        public decimal Quantity
        {
            get => _quantity;
            set => SetProperty(ref _quantity, value);
        }

        /// <summary>
        /// Assigned once as Amount * Quantity while resolving the visit; changing Amount or
        /// Quantity afterwards does not recompute it.
        /// </summary>
        public decimal Total
        {
            get => _total;
            set => SetProperty(ref _total, value);
        }

        public string StartTime
        {
            get => _startTime;
            set => SetProperty(ref _startTime, value);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Loads the cached centre context first, then resolves the visit only when
        /// "selectedBusinessLoungeVisit" is present; without it the visit fields keep their
        /// previous values.
        /// </summary>
        public override async Task OnNavigatedToAsync(INavigationParameters navigationParameters)
        {
            CenterContext = await GetCachedContext(CategoryType.Centre)
                .ConfigureAwait(false);

            if (navigationParameters.TryGetValue<BusinessLoungeVisit>("selectedBusinessLoungeVisit", out var businessLoungeVisit))
            {
                _businessLoungeVisit  = businessLoungeVisit;
                await ResolveBusinessLoungeVisit(_businessLoungeVisit).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Fetches the account and contact using the ids that ResolveBusinessLoungeVisit placed in
        /// Context, and continues to billing only when both lookups return a value; a null from
        /// either gives the same message as an exception.
        /// </summary>
        public override async Task ExecuteServiceCommand()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                var company = await ManagerService.GetAccount(Context?.SelectedAccount.Id)
                    .ConfigureAwait(false);

                var contact = await ManagerService.GetContact(Context?.AssociatedContact.Id)
                    .ConfigureAwait(false);

                // Busy is cleared before saving context and navigating, so the success path never
                // reaches the catch's reset.
                await SetIsBusy(false).ConfigureAwait(false);

                if (company != null && contact != null)
                {
                    // Stores the fetched pair as the Customer view context before the billing
                    // screen is opened.
                    await NavigationService.SaveViewContext(new AccountContext(company, contact), ContextType.Customer)
                        .ConfigureAwait(false);

                    // Marks the billing navigation as coming from a lounge visit and forwards the
                    // current Category.
                    var parameters = new NavigationParameters
                    {
                        { "businessLoungeVisit", true },
                        { "Category", Category }
                    };

                    await NavigationService.NavigateAsync<UpcommingBillViewModel>(parameters)
                        .ConfigureAwait(false);
                }
                else
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                                                       Translator.Translate("CompanyContactSelectionErrorMessage"),
                                                       Translator.Translate("Ok"))
                        .ConfigureAwait(false);
                }
            }
            catch(Exception ex)
            {
                // Needed here because the exception may be thrown before the busy flag was cleared
                // above.
                await SetIsBusy(false).ConfigureAwait(false);
                Telemetry.TrackError(ex);
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                                                   Translator.Translate("CompanyContactSelectionErrorMessage"),
                                                   Translator.Translate("Ok"))
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Public entry point bound to the confirmation dialog's SubmitCommand; it simply runs the
        /// protected submit logic.
        /// </summary>
        public async Task SubmitCommandAsync()
        {
            await ExecuteSubmitCommandAsync();
        }

        /// <summary>
        /// Order matters: busy and cancellation are set, the confirmation dialog is closed, then
        /// the check-out runs. A false result shows an error, logs it and stops; success logs an
        /// action event, shows a message and navigates back. The finally block clears busy on every
        /// path, including the early return.
        /// </summary>
        protected override async Task ExecuteSubmitCommandAsync()
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);
                // Runs before the service request that receives CancellationToken.
                SetCancellation();

                // Closing the confirmation dialog first keeps it from staying open behind the
                // request and the result message.
                await NavigationService.PopDialog().ConfigureAwait(false);

                var jobStatus = await ManagerService.BusinessLoungeCheckOut(_businessLoungeVisit, CancellationToken)
                    .ConfigureAwait(false);

                if (!jobStatus)
                {
                    await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                                                       Translator.Translate("BusinessLoungeCheckOutErrorMessage"), Translator.Translate("Ok"))
                        .ConfigureAwait(false);
                    Telemetry.TrackError(new Exception(AppResources.BusinessLoungeCheckOutErrorMessage));
                    return;
                }

                // Records the visit id and its membership type id as a check-out action only after
                // the service reported success.
                TelemetryService.TrackActionEvent(new CheckoutBusinessLoungeTelemetryAction(_businessLoungeVisit.Id, _businessLoungeVisit?.MembershipTypeId));

                await DialogService.DisplayMessage(Translator.Translate("Success"),
                                                   Translator.Translate("BusinessLoungeCheckOutSuccessMessage"), Translator.Translate("Ok"))
                    .ConfigureAwait(false);

                await NavigationService.NavigateBackTo<CategoryViewModel>().ConfigureAwait(false);
            }
            catch(TaskCanceledException timeoutEx)
            {
                // The timeout message is shown only if this view model is still the current one,
                // so a user who navigated away sees no dialog; the error is logged either way.
                if (this == NavigationService.CurrentViewModel)
                {
                    await DialogService.DisplayMessage(Translator.Translate("Timeout"),
                                                       Translator.Translate("BusinessLoungeCheckOutErrorMessage"), Translator.Translate("Ok"))
                        .ConfigureAwait(false);
                }
                Telemetry.TrackError(timeoutEx);
            }
            catch(Exception ex)
            {
                await DialogService.DisplayMessage(Translator.Translate("ErrorLabel"),
                                                   Translator.Translate("BusinessLoungeCheckOutErrorMessage"), Translator.Translate("Ok"))
                    .ConfigureAwait(false);
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }

        protected override async Task ExecuteContinueCommand()
        {
            // The submit command can execute only while not busy, which blocks a second check-out
            // while one is running.
            ConfirmationDialog = ConfirmationDialog ??
                                 new ConfirmationDialogWithDescriptionViewModel(NavigationService, TelemetryEventId.BusinessLoungeSubmitCheckOut)
                                 {
                                     SubmitCommand = new AsyncCommand(async () => await SubmitCommandAsync().ConfigureAwait(false),
                                                                      () => !IsBusy),
                                     Description = Translator.Translate("VisitorCheckOutDialogDescription")
                                 };

            // Displays the shared dialog instance with the warning icon key and a translated
            // title; the dialog stays open until submit pops it.
            NavigationService.TryDisplayDialogWithContent<ConfirmationDialogWithDescriptionViewModel>("thl-warning",
                                                                                                      Translator.Translate("PleaseConfirmTitle"),
                                                                                                      ConfirmationDialog);
        }

        /// <summary>
        /// After the base call finishes, queues a main-thread pass that re-evaluates CanExecute for
        /// the four commands, since their predicates depend on IsBusy. ContinueWith without options
        /// runs that pass even when the base task faults.
        /// </summary>
        protected override Task SetIsBusy(bool busy)
        {

            return base.SetIsBusy(busy).ContinueWith(task =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    ConfirmationDialog?.SubmitCommand?.ChangeCanExecute();
                    ContinueCommand?.ChangeCanExecute();
                    MembershipCommand?.ChangeCanExecute();
                    PaymentCommand?.ChangeCanExecute();
                });
            });
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Turns the visit into display properties and a fresh navigation Context; any exception is
        /// only logged, leaving whatever properties were already set.
        /// </summary>
        private async Task ResolveBusinessLoungeVisit(BusinessLoungeVisit businessLoungeVisit)
        {
            try
            {
                await SetIsBusy(true).ConfigureAwait(false);

                // An early return still passes through finally, so busy is cleared for a null
                // visit.
                if (businessLoungeVisit == null)
                    return;

                // Splits on single spaces and keeps only the first two parts: "First Middle Last"
                // gives FirstName "First" and LastName "Middle"; a one-word name gives an empty
                // LastName.
                var contactName = businessLoungeVisit.ContactName.Split(' ');

                var contact = new Contact
                {
                    Email = businessLoungeVisit.Email,
                    FirstName = contactName[0],
                    LastName = contactName.Length > 1 ? contactName[1] : string.Empty,
                    Id = businessLoungeVisit.ContactId
                };

                var account = new Account
                {
                    Name = businessLoungeVisit.CompanyName,
                    Id = businessLoungeVisit.AccountId
                };

                // A new Context replaces any earlier one; ExecuteServiceCommand later reads the
                // account and contact ids from it.
                Context = new ContextNavigationItem();
                Context.AssociatedContact = contact;
                Context.SelectedAccount = account;

                StartTime = businessLoungeVisit.CheckInDate.ToString(_timeFormatSource.GetFormat(DateTimeFormats.Time));

                var membershipType = await GetBusinessLoungeVisitMembershipType(businessLoungeVisit)
                    .ConfigureAwait(false);

                // Null when no membership type could be resolved.
                MembershipType = membershipType?.Name;

                var memberships = await GetContactMemberships(businessLoungeVisit.ContactId).ConfigureAwait(false);
                
                // Remains null when the membership lookup failed and returned null.
                Memberships = memberships?.ToObservableCollection();
                Quantity = businessLoungeVisit.NumberOfVisitors;
                Amount = businessLoungeVisit.VariablePrice;
                // For example, 3 visitors at a variable price of 12.50 give a Total of 37.50.
                Total = Amount * Quantity;

                await GetComments().ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                Telemetry.TrackError(ex);
            }
            finally
            {
                await SetIsBusy(false).ConfigureAwait(false);
            }
        }
        
        /// <summary>
        /// Maps the contact's membership DTOs and copies the visit entitlement (total and
        /// remaining) onto the first membership only. Returns null for a null DTO list or on any
        /// exception, which is logged.
        /// </summary>
        private async Task<IEnumerable<Membership>> GetContactMemberships(string contactId)
        {
            try
            {
                var membershipsDto = await ManagerService.GetMembershipsByContactId(contactId)
                    .ConfigureAwait(false);

                var memberships = membershipsDto?.Select(x => Membership.FromDto(x)).ToList();
                var membership = memberships?.FirstOrDefault();

                var freeVisits = await ManagerService.GetBusinessLoungeVisits(contactId)
                    .ConfigureAwait(false);

                // Entitlement is applied only when both the visit summary and at least one
                // membership exist; later memberships never receive it.
                if (freeVisits != null && membership != null)
                {
                    membership.Allowance = freeVisits.TotalEntitlement;
                    membership.RemainingVisits = freeVisits.RemainingEntitlement;
                }
                  
                return memberships;
            }
            catch (Exception e)
            {
                Telemetry.TrackError(e);
                return null;
            }
        }

        /// <summary>
        /// Uses the visit's own membership type id when present, otherwise the type id of the
        /// contact's first membership. Returns null when neither yields an id or when any call
        /// throws.
        /// </summary>
        private async Task<MembershipType> GetBusinessLoungeVisitMembershipType(BusinessLoungeVisit businessLoungeVisit)
        {
            string membershipTypeId;

            try
            {
                membershipTypeId = businessLoungeVisit.MembershipTypeId;
                if (string.IsNullOrEmpty(membershipTypeId))
                {
                    var membershipDto = await ManagerService.GetContactMemberships(businessLoungeVisit.ContactId)
                        .ConfigureAwait(false);
                    // Yields null when the contact has no memberships, which skips the type lookup
                    // below.
                    membershipTypeId = membershipDto?.FirstOrDefault()?.MembershipTypeId.ToString();
                }

                if (!string.IsNullOrEmpty(membershipTypeId))
                {
                    var membershipType = await ManagerService.GetMembershipTypeById(membershipTypeId)
                        .ConfigureAwait(false);

                    return membershipType;
                }

                return null;
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
                return null;
            }

        }

        #endregion
    }
}
