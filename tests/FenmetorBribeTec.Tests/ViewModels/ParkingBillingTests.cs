/*
 * Builds an AddParkingBillingViewModel over navigation, API and metadata fakes and walks it
 * through a navigation to a parking bay. The constructor sets up a centre and a customer context
 * and three price list entries. It also sets up a breakdown call that records each request and
 * answers with the period's day count. Business rules hold one selected booking with an end-date
 * rule of 2027-07-05. Tests check the derived start, end, unit price and total, how bad dates
 * block Continue and stop pricing, and which screen confirming the bill dialog navigates back to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Services;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.ViewModels.Billing;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.Common.Data.Service;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.Services.Configuration;
using Fenmetor.BribeTec.Common.Util.FormatSource;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.ViewModels
{
    /// <summary>Monthly parking on a company's booking, its dates, period total and booking.</summary>
    [Collection("Forms")]
    public class ParkingBillingTests
    {
        /// <summary>
        /// The selected booking's start: the parking start is expected to default to it, and an
        /// earlier start is refused.
        /// </summary>
        private static readonly DateTime BookingStart = new DateTime(2026, 7, 6);

        private readonly NavigationServiceFake _navigation = new NavigationServiceFake();
        private readonly DialogServiceFake _dialogs = new DialogServiceFake();
        /// <summary>
        /// Each breakdown request as price id, start, end and unit price, so tests can see whether
        /// pricing was asked for and for which period.
        /// </summary>
        private readonly List<(string PriceId, DateTime Start, DateTime End, decimal Price)> _breakdowns = new List<(string, DateTime, DateTime, decimal)>();
        private readonly AddParkingBillingViewModel _viewModel;

        /// <summary>
        /// xUnit runs this constructor for each test, so every test starts with fresh fakes, an
        /// empty breakdown list and a new view model.
        /// </summary>
        public ParkingBillingTests()
        {
            FormsPlatform.Init();
            _navigation.Contexts[ContextType.Centre] = new Location
            {
                Id = "1001",
                PriceFormating = 2,
                Currency = new Currency { Id = "GBP", Symbol = "£", IsCurrencySymbolFirst = true },
                Address = new Address { CountryIsoCode = "GB" },
            };
            _navigation.Contexts[ContextType.Customer] = new AccountContext(new Account { Id = "A1" }, new Contact { Id = "C1" });

            // Each key names an API member that the view model calls, and its handler gets that
            // call's arguments. PR-OLD ended yesterday and PR-ALL names no inventory, and the
            // tests expect PR-BAY's 180.5 for bay 5501.
            var manager = ApiServiceFake.Create(new Dictionary<string, Func<object[], object>>
            {
                ["get_User"] = _ => new UserInfo(),
                ["GetPriceList"] = args => Task.FromResult<IEnumerable<PriceListDto>>(new[]
                {
                    new PriceListDto { Id = "PR-ALL", Value = 150m },
                    new PriceListDto { Id = "PR-OLD", Value = 120m, InventoryId = 5501, EndDate = DateTime.Today.AddDays(-1) },
                    new PriceListDto { Id = "PR-BAY", Value = 180.5m, InventoryId = 5501, ProductVariantId = 3 },
                }),
                ["GetParkingPriceBreakdown"] = args =>
                {
                    // args[1] and args[2] are the period's start and end, args[0] is the price id
                    // and args[3] is the unit price.
                    var (start, end) = ((DateTime)args[1], (DateTime)args[2]);
                    _breakdowns.Add(((string)args[0], start, end, (decimal)args[3]));
                    // The total is the whole days in the period plus 0.004. For example, 6 July
                    // 2026 to 31 July 2027 is 365 + 25 = 390 days, giving 390.004; the tests
                    // expect 390, so the 0.004 is rounded away before display.
                    return Task.FromResult(new PriceBreakdownDto { TotalContractAmountDueExcl = (end - start).Days + 0.004m });
                },
                ["AddParkingInventory"] = args => Task.FromResult(new JobStatus { Status = "Succeeded" }),
            }).Service;

            // The metadata holds the required, editable and visible rules for the dates and
            // prices, and the bookings that the parking can be attached to.
            var metadata = new BilingMetadataService();
            metadata.CreateMetadata(new BusinessRulesMetadata
            {
                AddNewSaleFlag = true,
                Description = "Monthly parking",
                StartDate = new BusinessRules<DateTime?> { IsRequired = true, IsEditable = true, IsVisible = true },
                EndDate = new BusinessRules<DateTime?> { IsRequired = true, IsEditable = true, IsVisible = true },
                UnitPrice = new BusinessRules<decimal?> { IsEditable = true, IsVisible = true },
                TotalPrice = new BusinessRules<decimal?> { IsVisible = true },
                RelatedBookings = new[]
                {
                    new RelationshipBooking
                    {
                        // The only related booking, and it is selected. Its start becomes the
                        // parking start, and its OnSelect EndDate default of 2027-07-05 is moved
                        // to the end of that month, 31 July 2027.
                        IsSelected = true,
                        StartDate = BookingStart,
                        EndDate = new DateTime(2027, 7, 5),
                        ExternalReferenceIds = new[] { new ExternalReferenceIds { SystemName = "Titan/InventorySale/InventorySaleID", Identifier = "IS-5" } },
                        // The booking's own rule for the end of a parking on it.
                        Events = new Events
                        {
                            OnSelect = new List<UiFieldDto>
                            {
                                new UiFieldDto { Name = "EndDate", IsEditable = true, IsVisible = true, UiFieldRules = new Rules { Required = true, DefaultValue = "2027-07-05" } },
                            },
                        },
                    },
                },
            });

            var ui = new RecordingUi();
            // The navigation store and configuration are null objects, and the dialog service and
            // navigation fakes are shared with the tests.
            _viewModel = new AddParkingBillingViewModel(_navigation, NullObject.Of<INavigationStore>(), manager, ui, metadata, _dialogs, NullObject.Of<IConfiguration>(), new FormatSourceFactory(), new QuietTelemetry());
        }

        /// <summary>
        /// Feeds the same parameters to OnNavigatingToAsync and then OnNavigatedToAsync, in the
        /// order a navigation calls them; 5501 is the inventory id that the bay price entries
        /// carry.
        /// </summary>
        private async Task OpenAsync()
        {
            var parameters = new NavigationParameters
            {
                { "SelectedParkingInventoryId", "5501" },
                { "SelectedParkingInventoryName", "Bay P1" },
            };
            await _viewModel.OnNavigatingToAsync(parameters);
            await _viewModel.OnNavigatedToAsync(parameters);
        }

        [Fact]
        public async Task ParkingRunsFromTheBookingStartToTheEndOfTheMonthOfItsEndRuleAndIsPricedForThatPeriod()
        {
            await OpenAsync();

            // The period runs from the booking start to its end rule moved to the month's end, and
            // exactly one breakdown is requested for that period at PR-BAY's price.
            Assert.Equal(BookingStart, _viewModel.StartDate.Value);
            Assert.Equal(new DateTime(2027, 7, 31), _viewModel.EndDate.Value);
            Assert.Equal(180.5m, _viewModel.UnitPrice.Value);
            Assert.Equal(("PR-BAY", BookingStart, new DateTime(2027, 7, 31), 180.5m), _breakdowns.Single());
            Assert.Equal(390m, _viewModel.TotalPrice.Value);
            Assert.True(_viewModel.ContinueCommand.CanExecute());

            // An end before the start is refused and not priced.
            _viewModel.EndDate.Value = BookingStart.AddDays(-1);
            Assert.False(_viewModel.EndDate.IsValid);
            Assert.False(_viewModel.ContinueCommand.CanExecute());
            // The breakdown list still has one entry, so the invalid end asked for no price.
            Assert.Single(_breakdowns);

            // A valid end enables Continue again and triggers a new breakdown for the new period.
            _viewModel.EndDate.Value = new DateTime(2026, 12, 31);
            Assert.True(_viewModel.ContinueCommand.CanExecute());
            Assert.Equal(("PR-BAY", BookingStart, new DateTime(2026, 12, 31), 180.5m), _breakdowns.Last());
            // 6 July to 31 December 2026 is 25 + 31 + 30 + 31 + 30 + 31 = 178 days, so the
            // returned 178.004 shows as 178.
            Assert.Equal(178m, _viewModel.TotalPrice.Value);

            // A start before the booking's is refused.
            _viewModel.StartDate.Value = BookingStart.AddDays(-1);
            // Only Continue is checked here; a start before the booking's is enough on its own to
            // disable it.
            Assert.False(_viewModel.ContinueCommand.CanExecute());
        }

        [Fact]
        public async Task ConfirmingGoesBackToTheUpcomingBillWhenThereIsOne()
        {
            await OpenAsync();

            // Continue opens a BillingDialogViewModel through navigation, and it has to be the
            // only dialog shown before it is confirmed.
            await _viewModel.ContinueCommand.ExecuteAsync();
            var dialog = Assert.IsType<BillingDialogViewModel>(_navigation.Dialogs.Single());
            await dialog.ConfirmCommand.ExecuteAsync();

            // The job test's path has no upcoming bill to go back to and falls back to the category.
            Assert.Equal(typeof(UpcommingBillViewModel), _navigation.Backs.Last());
        }
    }
}
