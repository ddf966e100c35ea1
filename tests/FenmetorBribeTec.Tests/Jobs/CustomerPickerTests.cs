/*
 * Covers the customer picker reached from a Customer item when no company is chosen yet. The first
 * test checks that a three-letter search sends nothing while four letters query the server with a
 * trailing "*". It then checks that the chosen company is saved as the Customer view context. The
 * second test checks that choosing a blocked company raises an alert. OpenPicker goes from the
 * home page through the Customer menu. Type copies what the search box does, running the search
 * only when SearchCommand allows it, and Found and Account read the picker's result groups.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Data.CustomerSearch;
using Fenmetor.BribeTec.Common.Services;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>A company item with no company chosen opens the customer picker; the company chosen becomes the customer context.</summary>
    [Collection("Forms")]
    public class CustomerPickerTests
    {
        /// <summary>
        /// Account id of the company found by "Nort", compared with the saved context.
        /// </summary>
        private const string Northwind = "3f2a9c1e-7b4d-4e8a-9c2f-1a5b6d7e8f90";

        [Fact]
        public async Task ShortTextSendsNoSearchAndTheCompanyFoundAndChosenBecomesTheContext()
        {
            await using var app = await SignedInApp.StartAsync();
            var picker = OpenPicker(app);
            // Before any typing the picker already lists companies, among them "Contoso
            // Consulting".
            Assert.True(app.Until(() => Found(picker).Contains("Contoso Consulting")));

            // Three letters: SearchCommand refuses the text, so no search is sent.
            Type(app, picker, "Nor");
            // Waits 500 ms so that any delayed search would have reached the journal before the
            // check.
            app.Host.Pump(TimeSpan.FromMilliseconds(500));
            // Query may be null for requests without one, hence `?.` and `== true`.
            Assert.DoesNotContain(app.Backend.Journal(), entry => entry.Query?.Contains("searchText") == true);

            // Four letters: the search goes out with "*" appended, so "Nort" is sent as
            // "?searchText=Nort*".
            Type(app, picker, "Nort");
            Assert.True(app.Until(() => Found(picker).SequenceEqual(new[] { "Northwind Traders Ltd" })));
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/companies/api/v1/advancedsearch" && entry.Query == "?searchText=Nort*" && entry.Status == 200);

            // Selecting passes the AccountSearchResult; Continue becomes executable once the
            // selection is taken.
            app.Host.Invoke(() => picker.ItemSelectedCommand.Execute(Account(picker, "Northwind Traders Ltd")));
            Assert.True(app.Until(() => picker.ContinueCommand.CanExecute(null)));
            app.Host.Invoke(() => picker.ContinueCommand.Execute(null));

            // Continuing goes on to the company's details page.
            app.WaitFor<CustomerDetailsViewModel>();
            // The choice is stored as the navigation service's Customer view context, and its
            // account id is the chosen company's.
            var saved = await app.Host.Resolve<INavigationService>().GetViewContext<AccountContext>(ContextType.Customer);
            Assert.Equal(Northwind, saved.SelectedAccount.Id);
        }

        [Fact]
        public async Task ChoosingABlockedCompanyShowsTheBlockedMessage()
        {
            await using var app = await SignedInApp.StartAsync();
            var picker = OpenPicker(app);
            // Search method 1 is the global search, which lists companies from other centres as
            // well.
            app.Host.Invoke(() => picker.SelectedSearchMethod = 1); // global search: Fabrikam's home is another centre

            Assert.True(app.Until(() => Found(picker).Contains("Fabrikam Holdings")));
            app.Host.Invoke(() => picker.ItemSelectedCommand.Execute(Account(picker, "Fabrikam Holdings")));
            Assert.True(app.Until(() => picker.ContinueCommand.CanExecute(null)));
            app.Host.Invoke(() => picker.ContinueCommand.Execute(null));

            // Continuing with a blocked account raises this alert instead of opening the company.
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Account blocked | This account is blocked. The customer can pay the outstanding balance online to unblock it.")));
        }

        /// <summary>Customer → Contacts with no company chosen yet: the customer picker comes up.</summary>
        private static CustomerPickerViewModel OpenPicker(SignedInApp app)
        {
            // Starts from the home page so that the category switch happens from a known page.
            app.WaitFor<HomePageViewModel>();
            app.Host.Invoke(() => app.Host.Menu.ChangeCategoryCommand.Execute("Customer"));
            var customer = app.WaitFor<CategoryViewModel>();
            // The category's items load asynchronously; "Contacts" must be listed before it is
            // selected.
            Assert.True(app.Until(() => customer.Items.Any(item => item.Title == "Contacts")));
            app.Host.Invoke(() => customer.SelectedItem = customer.Items.Single(item => item.Title == "Contacts"));
            // No company is chosen, so selecting Contacts shows the picker.
            return app.WaitFor<CustomerPickerViewModel>();
        }

        /// <summary>Typing in the search box: the text goes to Filter and the box runs the search with it when the command allows it.</summary>
        private static void Type(SignedInApp app, CustomerPickerViewModel picker, string text) => app.Host.Invoke(() =>
        {
            // Filter receives the text on every call, even when the search is refused.
            picker.Filter = text;
            var search = (ICommand)picker.SearchCommand;
            // CanExecute is given the text itself, which is where the short-text rule is applied.
            if (search.CanExecute(text))
            {
                search.Execute(text);
            }
        });

        /// <summary>The companies listed (one group per company).</summary>
        private static string[] Found(CustomerPickerViewModel picker) => picker.SearchResult.Select(group => group.Name).ToArray();

        /// <summary>
        /// Keeps the groups whose Item is an AccountSearchResult and requires exactly one with that
        /// account name.
        /// </summary>
        private static AccountSearchResult Account(CustomerPickerViewModel picker, string name) =>
            picker.SearchResult.Select(group => group.Item).OfType<AccountSearchResult>().Single(account => account.AccountName == name);
    }
}
