/*
 * Covers a company's previous invoices, the details of one invoice and credits on its line items,
 * all against the stub server. The first test pages and searches the invoice list, checks an
 * invoice's line groups and totals, and opens a line's credit history. The second credits two
 * lines in one confirmation and checks that both credits go out in a single POST and are stored.
 * The third checks that a credit larger than what remains of a line is rejected. OpenInvoice
 * navigates to the details page, OpenCredit opens the credit page for a line, and Line finds a
 * line by the start of its description across both groups.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels.Billing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common.Data.Billing;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>Previous invoices and an invoice's details; credit on invoice line items.</summary>
    [Collection("Forms")]
    public class PreviousInvoicesTests
    {
        [Fact]
        public async Task TheCompanysInvoicesAreSearchedAndPagedAndAnInvoiceShowsItsLinesTotalsAndCredits()
        {
            // With a page size of 1 each page holds one invoice, so HasMore and LoadMore can be
            // seen working.
            await using var app = await SignedInApp.StartAsync(settings: new Dictionary<string, string> { ["pageSize"] = "1" });
            app.Open<CustomerPickerViewModel>("Customer", "PreviousBilling");
            app.ChooseCompany("Northwind Traders Ltd");
            var invoices = app.WaitFor<PreviousInvoicesViewModel>();
            Assert.True(app.Until(() => !invoices.IsBusy && Numbers(invoices).SequenceEqual(new[] { "INV-1001-00041" }) && invoices.HasMore));
            app.Tap(invoices.LoadMoreCommand);
            // LoadMore appends the next page after the first invoice instead of replacing it.
            Assert.True(app.Until(() => Numbers(invoices).SequenceEqual(new[] { "INV-1001-00041", "INV-1001-00029" })));

            app.Host.Invoke(() => invoices.Filter = "Printing");
            app.Tap(invoices.SearchInvoicesCommand);
            Assert.True(app.Until(() => !invoices.IsBusy && Numbers(invoices).SequenceEqual(new[] { "INV-1001-00041" })));
            // The filter text is sent to the server as query.searchText.
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/invoices/api/v1/invoices" && entry.Query.Contains("query.searchText=Printing"));
            Assert.Equal("£2,644.00", invoices.Invoices.Single().FormattedAmount); // the server's total of its lines before tax

            var details = OpenInvoice(app, invoices);
            // Lines are grouped by service name, with non-recurring and recurring lines kept in
            // separate groups.
            Assert.Equal(new[] { "Printing (per page)", "Coffee and tea (per person)" }, details.GroupedNonRecurringLineItems.Select(group => group.ServiceName));
            Assert.Equal(new[] { "Suite 210 - monthly office fee", "Telephone line (monthly)" }, details.GroupedRecurringLineItems.Select(group => group.ServiceName));
            // The default total is £74.00, and switching SelectedType to 1 gives £2,570.00; the
            // two add up to the list's £2,644.00.
            Assert.Equal("£74.00", details.TotalAmount);
            app.Host.Invoke(() => details.SelectedType = 1);
            Assert.Equal("£2,570.00", details.TotalAmount);

            app.Host.Invoke(() => details.ShowCreditHistoryCommand.Execute(Line(details, "Printing")));
            var credit = app.Dialog<CreditDialogViewModel>().Credits.Single();
            // The line's single existing credit is compared as a tuple of quantity, amount and
            // credit note number.
            Assert.Equal((50m, 5m, "CN-1001-0007"), (credit.Quantity, credit.Amount, credit.CreditInvoiceNumber));
        }

        [Fact]
        public async Task CreditsOnTwoLinesAreSentTogetherAndTheLinesShowThem()
        {
            await using var app = await SignedInApp.StartAsync();
            var details = OpenInvoice(app);
            var credit = OpenCredit(app, details, "Printing");
            Assert.Equal(150, credit.Quantity.Value); // what is left of the line: 200 less 50 credited
            // 15 is the remaining 150 pages at 0.10 each, the same rate as the existing credit of
            // 5 for 50.
            Assert.Equal(15m, credit.TotalPrice.Value);
            app.Host.Invoke(() =>
            {
                credit.SelectedCreditReason = credit.CreditReasons.Single(reason => reason.Name == "Billing error");
                credit.Notes.Value = "Misprinted pages";
            });
            // Type enters the value as a user would, unlike the direct property sets above.
            app.Type(credit.Quantity, 50);
            app.Type(credit.TotalPrice, 5m);
            app.Tap(credit.ContinueCommand);
            var confirm = app.Dialog<CreditConfirmationDialogViewModel>();
            // Only this variant of the dialog lets the user queue the credit and go on to another
            // line.
            Assert.True(confirm.IsConfirmAndCreditAnotherItemVisible);
            app.Tap(confirm.ConfirmAndCreditAnotherItemCommand);

            details = app.WaitFor<PreviousInvoicesDetailsViewModel>();
            // The first credit is only marked as in progress on the device; it has not yet been
            // sent.
            Assert.True(Line(details, "Printing").IsInProgressLocally);
            credit = OpenCredit(app, details, "Telephone");
            app.Host.Invoke(() =>
            {
                credit.SelectedCreditReason = credit.CreditReasons.Single(reason => reason.Name == "Service not delivered");
                credit.Notes.Value = "Line down for a week";
            });
            app.Type(credit.Quantity, 1);
            app.Type(credit.TotalPrice, 17.5m);
            app.Tap(credit.ContinueCommand);
            confirm = app.Dialog<CreditConfirmationDialogViewModel>();
            // The confirmation now carries both queued credits.
            Assert.Equal(2, confirm.CreditRequests.Count());
            app.Tap(confirm.ConfirmCommand);

            details = app.WaitFor<PreviousInvoicesDetailsViewModel>();
            Assert.True(app.Until(() => !details.IsBusy && Line(details, "Printing").Credits.Count() == 2 && Line(details, "Telephone").Credits.Count() == 1));
            // Both credits go out together in one POST to the invoice's credits endpoint.
            Assert.Equal(1, app.Count("POST", "/invoices/api/v1/invoices/880001/credits"));
            // The stored invoice is read back, and each of its lines carries its own Credits
            // array.
            var lines = app.Stored("invoices", invoice => invoice.Str("Id") == "880001").Single().Objs("LineItems").ToList();
            var printing = lines.Single(line => line.Str("Id") == "990003").Objs("Credits").Last();
            // The newest credit on the line with id 990003 must hold the typed quantity, amount
            // and notes, and the chosen reason is stored as its id.
            Assert.Equal((50m, 5m, "2", "Misprinted pages"), (printing.Dec("Quantity"), printing.Dec("Amount"), printing.Str("CreditReasonId"), printing.Str("Comment")));
            Assert.Equal(17.5m, lines.Single(line => line.Str("Id") == "990002").Objs("Credits").Single().Dec("Amount"));
        }

        [Fact]
        public async Task AnAmountAboveWhatIsLeftOfTheLineShowsItsMessage()
        {
            await using var app = await SignedInApp.StartAsync();
            var credit = OpenCredit(app, OpenInvoice(app), "Printing");
            app.Host.Invoke(() =>
            {
                credit.SelectedCreditReason = credit.CreditReasons.First();
                credit.Notes.Value = "Misprinted pages";
            });
            // 20 is more than the 15 that remains of the line after its existing credit.
            app.Type(credit.TotalPrice, 20m);

            Assert.Contains("Credit amount must be less than remaining amount", credit.TotalPrice.Errors);
            // CanTap stays false while the amount is invalid.
            Assert.False(app.CanTap(credit.ContinueCommand));
        }

        /// <summary>Customer → PreviousBilling for Northwind, then the invoice on top (or the one given) with its lines.</summary>
        private static PreviousInvoicesDetailsViewModel OpenInvoice(SignedInApp app, PreviousInvoicesViewModel invoices = null)
        {
            // Without a list the helper starts from the Customer menu, and the first invoice shown
            // is the one opened.
            if (invoices == null)
            {
                app.Open<CustomerPickerViewModel>("Customer", "PreviousBilling");
                app.ChooseCompany("Northwind Traders Ltd");
                invoices = app.WaitFor<PreviousInvoicesViewModel>();
                Assert.True(app.Until(() => !invoices.IsBusy && invoices.Invoices.Any()));
            }

            app.Host.Invoke(() => invoices.SelectInvoiceCommand.Execute(invoices.Invoices.First()));
            app.Tap(invoices.ContinueCommand);
            var details = app.WaitFor<PreviousInvoicesDetailsViewModel>();
            // The page counts as loaded once four lines are there across both groups.
            Assert.True(app.Until(() => !details.IsBusy && details.NonRecurringCount + details.RecurringCount == 4));
            return details;
        }

        /// <summary>Selects the line and taps Credit: the credit page.</summary>
        private static PreviousInvoicesCreditViewModel OpenCredit(SignedInApp app, PreviousInvoicesDetailsViewModel details, string line)
        {
            app.Host.Invoke(() => details.SelectLineItemCommand.Execute(Line(details, line)));
            app.Tap(details.CreditCommand);
            return app.WaitFor<PreviousInvoicesCreditViewModel>();
        }

        /// <summary>
        /// The groups are flattened into a single sequence of lines; Single throws unless exactly
        /// one description starts with the given text.
        /// </summary>
        private static LineItem Line(PreviousInvoicesDetailsViewModel details, string description) =>
            details.GroupedNonRecurringLineItems.Concat(details.GroupedRecurringLineItems).SelectMany(group => group).Single(line => line.Description.StartsWith(description));

        /// <summary>
        /// Invoices may still be null while loading, and the empty array keeps the comparisons in
        /// Until from throwing.
        /// </summary>
        private static string[] Numbers(PreviousInvoicesViewModel invoices) => invoices.Invoices?.Select(invoice => invoice.Number).ToArray() ?? new string[0];
    }
}
