/*
 * Tests the first step of ExpenseInquiryViewModel, using fake manager and local API services and a
 * centre whose currency is EUR. One test feeds amounts through the unfocus command and checks
 * which are rejected and how valid ones are reformatted. The other checks that deleted currencies
 * are hidden, and that Continue records no navigation when the amount or the currency is missing.
 * OpenAsync must run before either check, so the currencies and the local user have been loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Utils.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.ExpenseInquiry;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.Service;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.ViewModels
{
    /// <summary>First step of an expense inquiry: currency and amount are required.</summary>
    [Collection("Forms")]
    public class ExpenseInquiryTests
    {
        private readonly NavigationServiceFake _navigation = new NavigationServiceFake();
        /// <summary>
        /// GetLocalUser returns this same default UserInfo instance.
        /// </summary>
        private readonly UserInfo _localUser = new UserInfo();
        private readonly ExpenseInquiryViewModel _viewModel;

        public ExpenseInquiryTests()
        {
            FormsPlatform.Init();
            _navigation.Contexts[ContextType.Centre] = new Location { Id = "1001", CurrencyId = "EUR" };
            var manager = ApiServiceFake.Create(new Dictionary<string, Func<object[], object>>
            {
                ["GetCurrencies"] = _ => Task.FromResult<IEnumerable<Currency>>(new[]
                {
                    new Currency { Id = "USD", Name = "US dollar", IsDeleted = true },
                    new Currency { Id = "GBP", Name = "Pound sterling" },
                    new Currency { Id = "EUR", Name = "Euro" },
                }),
            }).Service;
            var local = ApiServiceFake.Create(new Dictionary<string, Func<object[], object>>
            {
                ["GetLocalUser"] = _ => Task.FromResult(_localUser),
            }).Service;
            var ui = new RecordingUi();
            _viewModel = new ExpenseInquiryViewModel(_navigation, NullObject.Of<INavigationStore>(), local, manager, ui, ui, new QuietTelemetry(), new DialogServiceFake());
        }

        private async Task OpenAsync()
        {
            await _viewModel.OnNavigatingToAsync(new NavigationParameters());
            await _viewModel.OnNavigatedToAsync(new NavigationParameters());
        }

        [Fact]
        public async Task AmountMustBeANumberAboveZeroWithAtMostTwoDecimals()
        {
            await OpenAsync();

            // Rejected inputs: empty, non-numeric, negative, zero in two forms, three decimals,
            // and a space used as a thousands separator.
            foreach (var bad in new[] { "", "abc", "-5", "0", "0.00", "12.345", "1 000" })
            {
                _viewModel.Amount.Value = bad;
                // Validation and reformatting happen in the unfocus command, so it runs after each
                // value is set.
                await _viewModel.UnfocusedAmountCommand.ExecuteAsync();

                Assert.False(_viewModel.Amount.IsValid, bad);
                Assert.NotEmpty(_viewModel.Amount.Errors);
                Assert.False(_viewModel.ContinueCommand.CanExecute(), bad);
            }

            // Valid amounts are rewritten with two decimals, and a comma is accepted as the
            // decimal separator: "0,05" becomes "0.05".
            foreach (var (typed, shown) in new[] { ("12", "12.00"), ("12.5", "12.50"), ("0,05", "0.05") })
            {
                _viewModel.Amount.Value = typed;
                await _viewModel.UnfocusedAmountCommand.ExecuteAsync();

                Assert.True(_viewModel.Amount.IsValid, typed);
                Assert.Equal(shown, _viewModel.Amount.Value);
                Assert.True(_viewModel.ContinueCommand.CanExecute(), typed);
            }
        }

        [Fact]
        public async Task DeletedCurrenciesAreNotOfferedAndContinueStaysWithoutAnAmountOrACurrency()
        {
            await OpenAsync();

            // USD is left out because it is deleted. The fake serves GBP before EUR but the
            // expected order is EUR then GBP, so the view model reorders the list.
            Assert.Equal(new[] { "EUR", "GBP" }, _viewModel.Currencies.Select(c => c.Id));

            // First Continue runs with no amount, then with an amount but the currency cleared;
            // neither attempt may add a navigation.
            await _viewModel.ContinueCommand.ExecuteAsync();
            _viewModel.Amount.Value = "40.10";
            _viewModel.SelectedCurrency.Value = null;
            await _viewModel.ContinueCommand.ExecuteAsync();
            Assert.Empty(_navigation.Navigations);
        }
    }
}
