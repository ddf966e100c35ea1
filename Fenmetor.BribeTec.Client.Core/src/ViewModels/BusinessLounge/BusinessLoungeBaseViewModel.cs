/*
 * Holds the state and commands shared by lounge booking screens: a quantity, a unit amount,
 * free-visit information and a priced total, plus account comments. A change to the quantity or
 * the amount waits half a second in DelayedTotalCalculation, then CalculateLoungeTotalPrice asks
 * the API service to price only the visits not covered by free visits and writes the rounded
 * result to Total. While that request runs, TotalPriceIsChanging keeps ContinueCommand disabled.
 * GetBusinessLoungePrice and GetComments load the amount and account notes, the commands navigate
 * to the bill, membership and payment screens, and subclasses supply the continue and submit
 * steps.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.Utils.Commands;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Data.Validation;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Telemetry;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using Fenmetor.BribeTec.Diagnostics;

namespace Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge
{
    public abstract class BusinessLoungeBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// Sent as the ItemId of every price request built in CalculateLoungeTotalPrice.
        /// </summary>
        protected const int LoungeServiceId = 3759;

        private readonly IConfiguration _configuration;

        /// <summary>
        /// Token source for polling, replaced by SetCancellation; it stays null until that method
        /// runs.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private ObservableCollection<Comment> _comments = new ObservableCollection<Comment>();
        private decimal _amount;
        private decimal _total;
        private ValidatableObject<double> _quantity;
        private bool _totalPriceIsChanging;
        private BusinessLoungeFreeVisitInfo _freeVisitInfo;
        /// <summary>
        /// Token source of the latest price request; each new request cancels the previous one, so
        /// only the newest result reaches Total.
        /// </summary>
        private CancellationTokenSource _calculateItemPriceCancellationTokenSource;
        private int _selectedBookingView;
        private bool _isPriceVariable;
        private Location _selectedCentreLocation;

        public BusinessLoungeBaseViewModel(
            INavigationService navigationService,
            INavigationStore navigationStore,
            IApiService managerService,
            IDialogService dialogService,
            IConfiguration configuration,
            ITranslator translator,
            ITelemetryService telemetryService)
            : base(navigationService, navigationStore, managerService, null, translator, telemetryService, dialogService)
        {
            Category = CategoryType.BusinessLounge;
            _configuration = configuration;

            // Starts at one visit, so a freshly opened screen prices a single visit.
            _quantity = new ValidatableObject<double>
            {
                Value = 1,
            };

            // Reacts to edits of Value on this initial quantity object; replacing the whole object
            // goes through the Quantity setter instead, which also starts a delayed recalculation.
            _quantity.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Value")
                {
                    DelayedTotalCalculation(true, false);
                }
            };

            ServiceCommand = new AsyncCommand(ExecuteServiceCommand);
            PaymentCommand = new AsyncCommand(ExecutePaymentCommand);
            // Membership navigation is allowed only while the view model is not busy.
            MembershipCommand = new AsyncCommand(ExecuteMembershipCommand, () => !IsBusy);
            // Continue is re-evaluated through ChangeCanExecute whenever TotalPriceIsChanging
            // flips.
            ContinueCommand = new AsyncCommand(ExecuteContinueCommand, () => CanExecuteContinue);
        }

        /// <summary>
        /// Gets the service command.
        /// </summary>
        /// <value>The service command.</value>
        public AsyncCommand ServiceCommand { get; private set; }

        /// <summary>
        /// Gets the payment command.
        /// </summary>
        /// <value>The payment command.</value>
        public AsyncCommand PaymentCommand { get; private set; }

        /// <summary>
        /// Gets the membership command.
        /// </summary>
        /// <value>The membership command.</value>
        public AsyncCommand MembershipCommand { get; private set; }

        /// <summary>
        /// Gets the continue command.
        /// </summary>
        /// <value>The continue command.</value>
        public AsyncCommand ContinueCommand { get; private set; }

        /// <summary>
        /// Gets or sets the selected centre location.
        /// </summary>
        /// <value>The selected centre location.</value>
        public override Location SelectedCentreLocation
        {
            get
            {
                return _selectedCentreLocation;
            }

            set
            {
                // The currency symbol and decimal places both come from the location, so bound
                // prices refresh when it changes.
                if (SetProperty(ref _selectedCentreLocation, value))
                {
                    OnPropertyChanged(nameof(CurrencySymbol));
                    OnPropertyChanged(nameof(FormatPrice));
                }
            }
        }

        /// <summary>
        /// Gets or sets the memberships.
        /// </summary>
        /// <value>The memberships.</value>
        public ObservableCollection<Membership> Memberships { get; set; }

        /// <summary>
        /// True both for a null collection and for an empty one.
        /// </summary>
        public bool IsCommentsCollectionEmpty => Comments?.Any() != true;

        /// <summary>
        /// SetCancellation must have run before this is read, because the source starts out null.
        /// </summary>
        public CancellationToken CancellationToken => _cancellationTokenSource.Token;

        public int CommentsCount => Comments?.Count ?? 0;

        public ObservableCollection<Comment> Comments
        {
            get { return _comments; }
            set
            {
                // The count and emptiness flags are derived from the collection reference, so they
                // are raised only when a new collection is assigned.
                if (SetProperty(ref _comments, value))
                {
                    OnPropertyChanged(nameof(CommentsCount));
                    OnPropertyChanged(nameof(IsCommentsCollectionEmpty));
                }
            }
        }

        /// <summary>
        /// Gets the has free visit.
        /// </summary>
        /// <value>The has free visit.</value>
        public bool HasFreeVisit => FreeVisitInfo?.HasFreeVisit ?? false;

        public bool IsPriceVariable
        {
            get
            {
                return _isPriceVariable;
            }

            set
            {
                SetProperty(ref _isPriceVariable, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the total price is changing.
        /// </summary>
        /// <value><c>true</c> if this instance is total price changing; otherwise, <c>false</c>.</value>
        public bool TotalPriceIsChanging
        {
            get
            {
                return _totalPriceIsChanging;
            }

            set
            {
                // Raised only on a real change, which disables Continue while a price is being
                // fetched and enables it again afterwards.
                if (SetProperty(ref _totalPriceIsChanging, value))
                {
                    ContinueCommand?.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Gets or sets the free visit information.
        /// </summary>
        /// <value>The free visit information.</value>
        public BusinessLoungeFreeVisitInfo FreeVisitInfo
        {
            get
            {
                return _freeVisitInfo;
            }

            set
            {
                // Free visits change the chargeable quantity, so a new price calculation starts at
                // once, without the half-second delay and without awaiting it.
                if (SetProperty(ref _freeVisitInfo, value))
                {
                    OnPropertyChanged(nameof(HasFreeVisit));
                    OnPropertyChanged(nameof(HasFreeGuest));
                    CalculateLoungeTotalPrice();
                }
            }
        }

        /// <summary>
        /// Gets the has free guest.
        /// </summary>
        /// <value>The has free guest.</value>
        public bool HasFreeGuest => FreeVisitInfo?.HasFreeGuest ?? false;

        /// <summary>
        /// Gets or sets the total.
        /// </summary>
        /// <value>The total.</value>
        public decimal Total
        {
            get
            {
                return _total;
            }

            set
            {
                SetProperty(ref _total, value);
            }
        }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>The quantity.</value>
        public ValidatableObject<double> Quantity
        {
            get
            {
                return _quantity;
            }

            set
            {
                if (SetProperty(ref _quantity, value))
                {
                    DelayedTotalCalculation(true, false);
                }
            }
        }

        /// <summary>
        /// Gets the free quantity.
        /// </summary>
        /// <value>The free quantity.</value>
        public double FreeQuantity => (HasFreeVisit ? 1 : 0) + (HasFreeGuest ? 1 : 0);

        /// <summary>
        /// Clamped at zero. With Quantity 3 plus a free visit and a free guest, 3 - 2 = 1 unit is
        /// charged; with Quantity 1 and a free visit, 1 - 1 = 0.
        /// </summary>
        protected double QuantityForCharge => Math.Max(Quantity.Value - FreeQuantity, 0);

        /// <summary>
        /// Gets or sets the cost.
        /// </summary>
        /// <value>The cost.</value>
        public decimal Amount
        {
            get
            {
                return _amount;
            }

            set
            {
                if (SetProperty(ref _amount, value))
                {
                    DelayedTotalCalculation(true, false);
                }
            }
        }

        /// <summary>
        /// Gets the currency symbol.
        /// </summary>
        /// <value>The currency symbol.</value>
        public string CurrencySymbol => SelectedCentreLocation?.Currency?.Symbol;

        /// <summary>
        /// Gets the format price.
        /// </summary>
        /// <value>The format price.</value>
        public int FormatPrice => SelectedCentreLocation?.PriceFormating ?? 2;

        /// <summary>
        /// Gets a value indicating whether this instance is comments view.
        /// </summary>
        /// <value><c>true</c> if this instance is comments view; otherwise, <c>false</c>.</value>
        public bool IsCommentsView => SelectedBookingView.Equals(1);

        /// <summary>
        /// Gets or sets the selected Room Booking View.
        /// </summary>
        /// <value>The selected room booking view.</value>
        public int SelectedBookingView
        {
            get
            {
                return _selectedBookingView;
            }

            set
            {
                if (SetProperty(ref _selectedBookingView, value))
                {
                    OnPropertyChanged(nameof(IsCommentsView));
                }
            }
        }

        protected virtual bool CanExecuteContinue => !IsBusy && !TotalPriceIsChanging;

        protected int PollingTimeout
        {
            get
            {
                var timeoutConfig = _configuration.GetString("jobStatusPollingTimeout");
                // Falls back to 60 seconds when the setting is missing or not an integer.
                return int.TryParse(timeoutConfig, out int timeout) ? timeout : 60;
            }
        }

        /// <summary>
        /// Executes the service command asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        public virtual async Task ExecuteServiceCommand()
        {
            var parameters = new NavigationParameters
            {
                { "businessLoungeVisit", true },
                { "Category", Category },
            };

            // The flag and category tell the bill screen which kind of booking opened it.
            await NavigationService.NavigateAsync<UpcommingBillViewModel>(parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Prices QuantityForCharge at the current Amount through the API service and rounds the
        /// result to FormatPrice decimals. With nothing to charge, it sets Total to zero without a
        /// request. Errors are reported to telemetry rather than thrown.
        /// </summary>
        protected async Task CalculateLoungeTotalPrice()
        {
            // Declared outside the try so the finally block can see it; if setup fails, this
            // default token is never cancelled and the flag is still cleared.
            var token = default(CancellationToken);
            try
            {
                // Cancels the request already running, so an older response arriving late cannot
                // overwrite a newer total.
                _calculateItemPriceCancellationTokenSource?.Cancel();
                _calculateItemPriceCancellationTokenSource = new CancellationTokenSource();
                token = _calculateItemPriceCancellationTokenSource.Token;

                if (QuantityForCharge > 0)
                {
                    // Set only when a request is actually made; the zero branch relies on the
                    // finally block to leave the flag false.
                    TotalPriceIsChanging = true;
                    var saleItem = new SaleItemPrice
                    {
                        Quantity = QuantityForCharge,
                        OverrideUnitPrice = Amount,
                        BookingLocationNumber = Context?.LocationNumber,
                        ItemId = LoungeServiceId,
                    };
                    // A token cancelled before the task starts makes Task.Run throw, which lands
                    // in the catch block and is reported.
                    await Task.Run(async () =>
                    {
                        var calculatedPrice = await ManagerService.CalculateItemPrice(saleItem).ConfigureAwait(false);
                        // Re-checks cancellation after the response, because the request itself is
                        // not given the token.
                        if (calculatedPrice != null && !token.IsCancellationRequested)
                        {
                            // Math.Round on decimals rounds half to even by default, so 12.345
                            // with two places becomes 12.34.
                            Total = Math.Round(calculatedPrice.TotalAmount, FormatPrice);
                        }
                    }, token).ConfigureAwait(false);
                }
                else
                {
                    Total = Math.Round(decimal.Zero, FormatPrice);
                }
            }
            catch (Exception ex)
            {
                Telemetry.TrackError(ex);
            }
            finally
            {
                // Cleared even on failure, so Continue is not left disabled. A superseded call
                // leaves the flag to the newer call that is still running.
                if (!token.IsCancellationRequested)
                {
                    TotalPriceIsChanging = false;
                }
            }
        }

        protected async Task ExecuteMembershipCommand()
        {
            var parameters = new NavigationParameters
            {
                { "memberships", Memberships },
            };

            // Hands the current Memberships collection to the membership details screen.
            await NavigationService.NavigateAsync<BusinessLoungeMembershipDetailsViewModel>(parameters, true).ConfigureAwait(false);
        }

        protected async Task ExecutePaymentCommand()
        {
            // Reads the selected account and associated contact without null checks, so both must
            // be set in Context before payment starts.
            var bookingContext = new BookingContext
            {
                Name = Context.SelectedAccount.Name,
                Description = Context.SelectedAccount.FormattedDescription,
                ContactName = Context.AssociatedContact.FullName,
                ContactEmail = Context.AssociatedContact.Email,
                IsTwoColumnVisible = true,
            };

            var parameters = new NavigationParameters
            {
                { "bookingContext", bookingContext },
                { "contactId", Context?.AssociatedContact?.Id },
                { "bookingPaymentMethod", "2" },
                { "telemetryRootEventId", TelemetryRootEventId.NavigateToPaymentDetailsEvent },
            };

            await NavigationService.NavigateAsync<PaymentDetailsViewModel>(parameters).ConfigureAwait(false);
        }

        /// <summary>
        /// Debounces recalculation: it snapshots the quantity and amount, waits 500 ms, and prices
        /// only if the value covered by a true flag is still the same. Every call shown passes
        /// amount true and quantity false, so only the amount check applies. For example, if
        /// Quantity changes from 1 to 3 and Amount stays the same during the wait, the second
        /// branch runs the calculation.
        /// </summary>
        protected async Task DelayedTotalCalculation(bool amount, bool quantity)
        {
            var quantityBefore = Quantity.Value;
            var amountPriceBefore = Amount;
            await Task.Delay(500).ConfigureAwait(false);
            if (quantityBefore == Quantity.Value && quantity)
            {
                await CalculateLoungeTotalPrice().ConfigureAwait(false);
            }
            else if (amountPriceBefore == Amount && amount)
            {
                await CalculateLoungeTotalPrice().ConfigureAwait(false);
            }
        }

        protected async Task GetComments()
        {
            // Filled into a new collection and assigned in one step, so the count and emptiness
            // notifications fire once.
            var comments = new ObservableCollection<Comment>();

            var account = await ManagerService.GetAccountExtended(Context?.SelectedAccount?.Id).ConfigureAwait(false);
            // Without an account or a company id, no note is requested and Comments keeps its
            // previous value.
            if (account != null && !string.IsNullOrEmpty(account.CompanyId))
            {
                var comment = await ManagerService.GetAccountNote(account.CompanyId).ConfigureAwait(false);

                // A note with both fields empty still replaces Comments, leaving it empty; a null
                // note leaves Comments unchanged.
                if (comment != null)
                {
                    if (!string.IsNullOrEmpty(comment.AccountCare))
                    {
                        // Note text carries no date of its own, so each comment is stamped with
                        // today's date. The account care comment is added before the preference
                        // comment.
                        Comment accountCare = new Comment()
                        {
                            Description = comment.AccountCare,
                            Date = DateTime.Today,
                            CommentType = CommentType.AccountCare,
                        };
                        comments.Add(accountCare);
                    }

                    if (!string.IsNullOrEmpty(comment.AccountPreference))
                    {
                        Comment accountPreference = new Comment()
                        {
                            Description = comment.AccountPreference,
                            Date = DateTime.Today,
                            CommentType = CommentType.Preference,
                        };
                        comments.Add(accountPreference);
                    }

                    Comments = comments;
                }
            }
        }

        protected async Task GetBusinessLoungePrice()
        {
            // Loads the lounge price for the context location; when the response or its price is
            // missing, Amount and IsPriceVariable keep their current values.
            var remotePrice = await ManagerService.GetBusinessLoungePrice(Context?.LocationNumber).ConfigureAwait(false);
            if (remotePrice?.Price != null)
            {
                // Setting Amount starts the delayed total calculation through its setter.
                Amount = remotePrice.Price.Value;
                var response = await ManagerService.GetReferenceValues("PricingType").ConfigureAwait(false);
                // The price is variable when its pricing type id, compared as a string, equals the
                // id of the reference value described as "VariableCost".
                IsPriceVariable = response.SingleOrDefault(x => x.Description == "VariableCost").Id == remotePrice.Price.PricingTypeId.ToString();
            }
        }

        /// <summary>
        /// Replaces the polling token source with one that cancels itself after PollingTimeout
        /// seconds, for example after 60 seconds when the setting is absent.
        /// </summary>
        protected void SetCancellation()
        {
            // The previous source is cancelled and disposed before the new one is created, so
            // anything still holding its token stops.
            if (_cancellationTokenSource != null && _cancellationTokenSource.Token.CanBeCanceled)
            {
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }

            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(PollingTimeout));
        }

        /// <summary>
        /// Subclasses supply the submit step.
        /// </summary>
        protected abstract Task ExecuteSubmitCommandAsync();

        /// <summary>
        /// Subclasses supply the continue step that runs through ContinueCommand.
        /// </summary>
        protected abstract Task ExecuteContinueCommand();
    }
}
