/*
 * Drives the signed-in client through each amend-agreement action for a customer company and
 * checks both the view models and what the test backend stored. Each test starts its own
 * SignedInApp and opens an action with OpenAction. It picks an agreement with Choose, sets fields
 * inside app.Host.Invoke and runs commands through Run. Anything that settles later is polled with
 * app.Until, and alerts are matched as "alert: Title | Message" lines of the host's output.
 * Results are read back from app.Backend.Store and from the request Journal. The tests share only
 * the fixed company id; the helpers at the end keep no state between calls.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.RequestToEarlyTerminate;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectInventory;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.SelectUser;
using Fenmetor.BribeTec.Client.Core.ViewModels.AmendAgreement.UserConfirmationDialog;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data.AmendAgreement.Enum;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>
    /// Customer → AmendAgreement → an action, for Northwind Traders Ltd: the company's
    /// agreements that offer it, the action's page with the rules the server gives for the chosen
    /// agreement, then the order, CRM ticket or termination the server stores, and the preview.
    /// </summary>
    [Collection("Forms")]
    public class AmendAgreementTests
    {
        /// <summary>
        /// The company's id as the backend knows it. It is matched in the agreement-list query and
        /// in the accountId of every CRM ticket SubmitWithFile reads back, so SubmitWithFile only
        /// fits tickets raised for this default company.
        /// </summary>
        private const string Northwind = "3f2a9c1e-7b4d-4e8a-9c2f-1a5b6d7e8f90";

        /// <summary>
        /// Renewal price change: the rules the server sends give a minimum price. A price under it
        /// is refused on the page. A valid price is stored on the booking and shown again when the
        /// agreement is reopened.
        /// </summary>
        [Fact]
        public async Task ChoosingAnAgreementOpensItsRulesAndANewRenewalPriceIsStoredAndReadBack()
        {
            // await using disposes the app, with its host and backend, when the test ends, even if
            // an assertion fails.
            await using var app = await SignedInApp.StartAsync();
            var select = OpenAction(app, "AmendUpcomingRenewalPrice");
            Assert.Equal(new[] { "Office Suite 210" }, select.Agreements.Select(agreement => agreement.Title));
            // The agreement list must have been asked for with the company's id in the query, not
            // only shown.
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/bookings/api/v1/bookings" && entry.Query.Contains(Northwind));

            var page = Choose<AmendUpcomingRenewalPriceViewModel>(app, select, "Suite 210");
            // ActionId carries 610004, the same id as the booking read back at the end of this
            // test. This ties the rule request to the chosen agreement.
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/businessrules/api/v1/ruletemplates"
                && entry.Query.Contains("Submission=AmendUpcomingRenewalPrice") && entry.Query.Contains("ActionId=610004"));
            Assert.Equal(2600m, page.RenewalPrice.Value);

            app.Host.Invoke(() => page.OverridePrice.Value = 2000m);
            // Checked straight after the Invoke returns, without Until, so the refusal must
            // already be in place when the setter has run. The minimum in the message, 2,340, is
            // 90% of the 2,600 renewal price.
            Assert.False(page.ContinueCommand.CanExecute());
            Assert.Equal("Minimum override price is £2,340.00", Assert.Single(page.OverridePrice.Errors));

            app.Host.Invoke(() => page.OverridePrice.Value = 2750m);
            // Becoming valid is polled rather than checked at once.
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            // Hooked before Continue runs, so every can-execute change from the whole submit is
            // checked.
            var onMainThread = RaisedOnMainThread(app, page.ContinueCommand);
            Run(app, page.ContinueCommand);
            var confirmation = app.Dialog<AmendAgreementConfirmationDialogViewModel>();
            Assert.Equal("You are about to change the renewal of this agreement.", confirmation.ConfirmationMessage);
            // The confirmation's To text ends with the new price, formatted in pounds with two
            // decimals.
            Assert.EndsWith("£2,750.00", confirmation.To);
            Run(app, confirmation.ConfirmCommand);

            Alert(app, "Success | The renewal price has been submitted.");
            Assert.True(onMainThread());
            // The booking keeps the price as text. Parsing with the invariant culture reads "2750"
            // the same whatever the thread's culture.
            Assert.Equal(2750m, decimal.Parse(app.Backend.Store.Find("bookings", "610004").Extended("RenewalPrice"), System.Globalization.CultureInfo.InvariantCulture));
            // Same instance: after the success alert, navigation returns to the existing agreement
            // list rather than building a new one.
            Assert.Same(select, app.WaitFor<SelectAgreementViewModel>());
            // Choosing the agreement again loads the page afresh, so 2,750 here is read back from
            // the backend.
            Assert.Equal(2750m, Choose<AmendUpcomingRenewalPriceViewModel>(app, select, "Suite 210").RenewalPrice.Value);
        }

        /// <summary>
        /// Upcoming renewal as a second user. The end date must be a month end, the price comes
        /// from the server's tiers, an out-of-policy override is refused, and the order's PDF
        /// preview is sent to a picked contact. An order is also made for an agreement that has
        /// none yet.
        /// </summary>
        [Fact]
        public async Task AnUpcomingRenewalIsPricedByTheServerRefusesAnOutOfPolicyPriceAndIsSentToTheCustomer()
        {
            // Signed in as another user than the default. This user sees two agreements for the
            // same action, where the default user of the first test sees one.
            await using var app = await SignedInApp.StartAsync("martin.clarke@corp.example");
            var select = OpenAction(app, "AmendUpcomingRenewal");
            Assert.Equal(new[] { "Office Suite 210", "Virtual Office Mailbox Plus" }, select.Agreements.Select(agreement => agreement.Title));
            var page = Choose<AmendUpcomingRenewalViewModel>(app, select, "Suite 210");

            // The renewal's end date is not the last day of a month.
            Assert.False(page.ContinueCommand.CanExecute());
            // The page opens already invalid, before any field is touched.
            Assert.Equal("The end date must be the last day of a month.", Assert.Single(page.EndDate.Errors));

            // 24 months from the start, moved to that month's last day, satisfies the month-end
            // rule.
            app.Host.Invoke(() => page.EndDate.Value = MonthEnd(page.StartDate.Value.Value.AddMonths(24)));
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            // 2,340 is 90% of 2,600.
            Assert.Equal(2340m, page.RenewalPrice.Value); // the 24-month tier of the suite's 2,600 a month
            // inventoryId 321 is the same id the move test stores as previousInventoryId when
            // leaving Suite 210.
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/pricing/api/v1/agreementprice" && entry.Body.Contains("\"inventoryId\":321"));

            Run(app, page.ShowTermTierPricesCommand);
            var tiers = app.Dialog<TermTierPricesDialogViewModel>();
            // Tier 3 of the 24+ term gives £2,080.00, which is 80% of 2,600.
            Assert.Equal("£2,080.00", tiers.CommissionTerms.Single(term => term.DisplayName == "24+").CommissionTiers["Tier 3"].FormattedRenewalPrice);
            // The tier dialog is popped before the page is edited again, so the later commands act
            // on the page, not the dialog.
            app.Host.Invoke(() => app.Host.Resolve<INavigationService>().PopDialog());

            app.Host.Invoke(() => page.OverridePrice.Value = 2000m);
            Assert.Equal("The price is below the minimum allowed by policy.", Assert.Single(page.OverridePrice.Errors));
            Assert.False(page.ContinueCommand.CanExecute());
            // A refused price never reaches the backend. StartsWith also covers sub-paths such as
            // the preview, and GETs are allowed.
            Assert.DoesNotContain(app.Backend.Journal(), entry => entry.Path.StartsWith("/orders/api/v1/orders") && entry.Method != "GET");

            app.Host.Invoke(() => page.OverridePrice.Value = 2500m);
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            var onMainThread = RaisedOnMainThread(app, page.ContinueCommand);
            Run(app, page.ContinueCommand);
            Run(app, app.Dialog<AmendAgreementConfirmationDialogViewModel>().ConfirmCommand);
            Alert(app, "Success | The upcoming renewal has been submitted.");
            Assert.True(onMainThread());
            // ORD-9001 is the id the backend gave the new order. The preview request below uses
            // the same id.
            var order = app.Backend.Store.Find("orders", "ORD-9001");
            Assert.Equal(2500m, order.Objs("inventoryInstances").Single().Dec("overridePrice"));

            // The preview is the server's PDF of the order; it is sent to a contact the user picks.
            var preview = app.WaitFor<PreviewAgreementViewModel>();
            Run(app, preview.PreviewCommand);
            Assert.True(app.Until(() => app.Host.Lines.Any(line => line.StartsWith("open: ") && line.EndsWith("(application/pdf)"))));
            Assert.Contains("GET /orders/api/v1/orders/ORD-9001/preview 200", app.Requests());

            Run(app, preview.SendToCustomerCommand);
            var recipient = app.Dialog<UserConfirmationDialogViewModel>();
            // Before any choice, the recipient dialog offers the company's default contact.
            Assert.Equal("alice.smith@northwind.example", recipient.SelectedUser.EmailAddress);
            Run(app, recipient.SelectUserCommand);
            var contacts = app.WaitFor<SelectUserViewModel>();
            // The contact list fills asynchronously, so the test waits for the wanted contact
            // before picking it.
            Assert.True(app.Until(() => contacts.Users?.Any(user => user.EmailAddress == "grace.hall@northwind.example") == true));
            app.Host.Invoke(() => contacts.SelectedUser = contacts.Users.Single(user => user.EmailAddress == "grace.hall@northwind.example"));
            Run(app, contacts.ContinueCommand);
            // Same instance: picking a contact returns to the open recipient dialog rather than a
            // new one.
            Assert.Same(recipient, app.Dialog<UserConfirmationDialogViewModel>());
            Run(app, recipient.ConfirmCommand);

            Alert(app, "Success | The agreement has been sent.");
            order = app.Backend.Store.Find("orders", "ORD-9001");
            Assert.Equal((int)AgreementStatus.Sent, order.Int("agreementStatusId"));
            // The stored contact id is compared with a fixed id from the backend's data.
            Assert.Equal("a1b2c3d4-0007-4a5b-9c8d-777777777777", order.Str("contactId"));
            app.WaitFor<NavigationItemViewModel>();

            // Liffey Analytics' Suite 3, at Dublin Docklands (one of Martin's centres), has no order yet: one is made.
            app.Host.Invoke(() => app.Host.Menu.ChangeCategoryCommand.Execute("Centre"));
            // The Centre category's picker changes the user's centre. The test then returns to
            // Home so the next OpenAction finds the customer menu again.
            Run(app, app.WaitFor<CategoryViewModel>().PickerCommand);
            app.ChooseCentre("Dublin Docklands");
            app.WaitFor<CategoryViewModel>();
            app.Host.Invoke(() => app.Host.Menu.ChangeCategoryCommand.Execute("Home"));
            // The agreement list is now that of another company, reachable because of the centre
            // chosen above.
            page = Choose<AmendUpcomingRenewalViewModel>(app, OpenAction(app, "AmendUpcomingRenewal", "Liffey Analytics"), "Suite 3");
            // Only the end date is set. The price stays as the server priced it, so no override is
            // sent.
            app.Host.Invoke(() => page.EndDate.Value = MonthEnd(page.StartDate.Value.Value.AddMonths(24)));
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            Run(app, page.ContinueCommand);
            Run(app, app.Dialog<AmendAgreementConfirmationDialogViewModel>().ConfirmCommand);
            // No alert is awaited here. Instead the backend is polled until its newest order
            // refers to the previous sale 910008.
            Assert.True(app.Until(() => app.Backend.Store.Set("orders").Last().Objs("inventoryInstances").Single().Int("previousSaleId") == 910008));
        }

        /// <summary>
        /// Recent renewal: an 18-month term is priced from the tiers and ordered. The preview is
        /// then sent to an employee found by search.
        /// </summary>
        [Fact]
        public async Task ARecentRenewalIsOrderedAndItsPreviewIsSentToAnEmployee()
        {
            await using var app = await SignedInApp.StartAsync();
            var page = Choose<AmendRecentRenewalViewModel>(app, OpenAction(app, "AmendRecentRenewal"), "Suite 212");
            // 18 months falls in the 12-23 month tier named in the next comment.
            app.Host.Invoke(() => page.EndDate.Value = MonthEnd(page.StartDate.Value.Value.AddMonths(18)));
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            // 1,805 is 95% of 1,900.
            Assert.Equal(1805m, page.OverridePrice.Value); // the 12-23 month tier of the suite's 1,900 a month

            var onMainThread = RaisedOnMainThread(app, page.ContinueCommand);
            Run(app, page.ContinueCommand);
            Run(app, app.Dialog<AmendAgreementConfirmationDialogViewModel>().ConfirmCommand);
            Alert(app, "Success | The recent renewal change has been submitted.");
            Assert.True(onMainThread());
            var order = app.Backend.Store.Set("orders").Last();
            // 610010 is the booking that the full-cancellation test finds for Suite 212, so the
            // order points back at that booking.
            Assert.Equal(610010, order.Objs("inventoryInstances").Single().Int("previousInventorySaleId"));
            Assert.Equal(1805m, order.Objs("inventoryInstances").Single().Dec("price"));

            // "Send to me" goes to the employee the user picks.
            var preview = app.WaitFor<PreviewAgreementViewModel>();
            Run(app, preview.SendToMeCommand);
            var recipient = app.Dialog<UserConfirmationDialogViewModel>();
            Assert.Equal("jane.doe@corp.example", recipient.SelectedUser.EmailAddress);
            Run(app, recipient.SelectUserCommand);
            var employees = app.WaitFor<SelectUserViewModel>();
            app.Host.Invoke(() =>
            {
                // Filter and search run in one Invoke, so the search sees the new filter.
                employees.Filter = "nora";
                employees.SearchCommand.Execute(null);
            });
            // The search is asynchronous. Exactly one employee must match.
            Assert.True(app.Until(() => employees.Users?.Count == 1));
            // The filter text must have been sent in the internal-users query, not applied only on
            // the device.
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/users/api/v1/internalUsers" && entry.Query.Contains("nora"));
            app.Host.Invoke(() => employees.SelectedUser = employees.Users.Single());
            Run(app, employees.ContinueCommand);
            Run(app, app.Dialog<UserConfirmationDialogViewModel>().ConfirmCommand);

            Alert(app, "Success | The agreement has been sent.");
            order = app.Backend.Store.Find("orders", order.Str("id"));
            Assert.Equal((int)AgreementStatus.SentToInternalUser, order.Int("agreementStatusId"));
            // The order keeps both the picked employee's id and, below, that employee's address as
            // its single internal email.
            Assert.Equal(91006, order.Int("internalUserId"));
            Assert.Equal("nora.quinn@corp.example", Assert.Single(order.Strs("internalEmails")));
        }

        /// <summary>
        /// Renewal of a recently terminated agreement: a 12-month order is made, an order activity
        /// is recorded, and closing the preview returns to the action list.
        /// </summary>
        [Fact]
        public async Task ARecentTerminationIsRenewedByANewOrder()
        {
            await using var app = await SignedInApp.StartAsync();
            var page = Choose<RenewRecentTerminationViewModel>(app, OpenAction(app, "RenewRecentTermination"), "Suite 214");
            app.Host.Invoke(() => page.EndDate.Value = MonthEnd(page.StartDate.Value.Value.AddMonths(12)));
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            // 1,900 is 95% of 2,000.
            Assert.Equal(1900m, page.OverridePrice.Value); // the 12-23 month tier of the suite's 2,000 a month

            var onMainThread = RaisedOnMainThread(app, page.ContinueCommand);
            Run(app, page.ContinueCommand);
            Run(app, app.Dialog<AmendAgreementConfirmationDialogViewModel>().ConfirmCommand);
            Alert(app, "Success | The renewal of the recent termination has been submitted.");
            Assert.True(onMainThread());
            var order = app.Backend.Store.Set("orders").Last();
            Assert.Equal((int)AgreementSaleType.RenewRecentTermination, order.Int("agreementSaleTypeId"));
            Assert.Equal(610011, order.Objs("inventoryInstances").Single().Int("previousInventorySaleId"));
            // The order is matched to its activity by the order's id.
            Assert.Contains(app.Backend.Store.Set("orderActivities"), activity => activity.Str("orderId") == order.Str("id"));

            Run(app, app.WaitFor<PreviewAgreementViewModel>().CloseCommand);
            // After Close the navigation item shown is the AmendAgreement menu, not the agreement
            // list.
            Assert.Equal("AmendAgreement", app.WaitFor<NavigationItemViewModel>().Title);
        }

        /// <summary>
        /// Virtual office renewal goes to CRM instead of an order. The ticket carries the sale id,
        /// the override price and the uploaded file.
        /// </summary>
        [Fact]
        public async Task AVirtualOfficeRenewalRaisesACrmTicketWithItsPriceAndFile()
        {
            await using var app = await SignedInApp.StartAsync();
            var page = Choose<AmendUpcomingRenewalCrmViewModel>(app, OpenAction(app, "AmendUpcomingRenewal"), "Mailbox Plus");
            Assert.Equal(150m, page.RenewalPrice.Value);
            // The end date is still unset, so Continue is refused.
            Assert.False(page.ContinueCommand.CanExecute());

            app.Host.Invoke(() =>
            {
                // Both fields are set in one Invoke, so validation sees them together.
                page.EndDate.Value = MonthEnd(page.StartDate.Value.Value.AddMonths(12));
                page.OverridePrice.Value = 140m;
            });
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            var onMainThread = RaisedOnMainThread(app, page.ContinueCommand);
            Run(app, page.ContinueCommand);
            // Runs the file step and confirmation, and returns the ticket the backend stored.
            var ticket = SubmitWithFile(app, "crm-renewal.pdf");

            Alert(app, "Success | The upcoming renewal has been submitted.");
            Assert.True(onMainThread());
            Assert.Equal("Renewals/VO Amend Upcoming Renewal", ticket.Str("description"));
            Assert.Contains("<saleId>910012</saleId>", ticket.Str("xmlContent"));
            // The price 140 is written into the ticket's XML without decimals.
            Assert.Contains("<overridePrice>140</overridePrice>", ticket.Str("xmlContent"));
            app.WaitFor<NavigationItemViewModel>();
        }

        /// <summary>
        /// Move within the centre: an office is picked from those available. A start on the current
        /// agreement's start day is refused by the server, and a later start is ordered with a
        /// warning for a lower price.
        /// </summary>
        [Fact]
        public async Task AMoveWithinTheCentreRefusesTheCurrentStartDateAndOrdersTheChosenOffice()
        {
            await using var app = await SignedInApp.StartAsync();
            var page = Choose<MoveWithinThisCentreViewModel>(app, OpenAction(app, "MoveWithinThisCenter"), "Suite 210");
            Assert.False(page.ContinueCommand.CanExecute());

            Run(app, page.NavigateToSelectInventoryPageCommand);
            var offices = app.WaitFor<AmendAgreementSelectInventoryViewModel>();
            // The inventory list loads asynchronously.
            Assert.True(app.Until(() => offices.InventoriesToShow?.Any() == true));
            var suite211 = offices.InventoriesToShow.Single(row => row.HeaderObject?.InventoryName == "Suite 211");
            // Suite 212 cannot be selected, while Suite 211 can.
            Assert.False(offices.SelectInventoryCommand.CanExecute(offices.InventoriesToShow.Single(row => row.HeaderObject?.InventoryName == "Suite 212")));
            app.Host.Invoke(() => offices.SelectInventoryCommand.Execute(suite211));
            Run(app, offices.ContinueCommand);
            // Same page instance: the office choice returns to the page it came from.
            Assert.Same(page, app.WaitFor<MoveWithinThisCentreViewModel>());
            // 1,710 is 95% of 1,800.
            Assert.True(app.Until(() => page.MovePrice.Value == 1710m)); // Suite 211's 1,800 a month, 12-23 month tier

            app.Host.Invoke(() =>
            {
                page.SelectedMoveRequester = page.MoveRequesters.First(); // customer-initiated
                // The same day as the current agreement's start is valid on the page, but the
                // server refuses it, which the next alert shows.
                page.StartDate.Value = page.Agreement.StartDateTime.Date;
            });
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            Run(app, page.ContinueCommand);
            Alert(app, "Error | The move must start on a different day from the current agreement.");

            // The first day of next month is a day that differs from the current start.
            var start = DateTime.Today.AddMonths(1);
            app.Host.Invoke(() => page.StartDate.Value = new DateTime(start.Year, start.Month, 1));
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            var onMainThread = RaisedOnMainThread(app, page.ContinueCommand);
            Run(app, page.ContinueCommand);
            Run(app, app.Dialog<AmendAgreementConfirmationDialogViewModel>().ConfirmCommand);

            Alert(app, "Success | The move within this centre has been submitted.");
            Assert.True(onMainThread());
            // A separate warning line appears as well as the success alert.
            Assert.Contains("alert: Warning | The new price is lower than the current price of the agreement.", app.Host.Lines); // customer-initiated, for less
            var order = app.Backend.Store.Set("orders").Last();
            // The new office is inventory 322 and the previous one is 321, which is Suite 210's id
            // as seen in the pricing request.
            Assert.Equal(3000, order.Int("saleTypeId"));
            Assert.Equal(322, order.Objs("inventoryInstances").Single().Int("inventoryId"));
            Assert.Equal(321, order.Objs("inventoryInstances").Single().Int("previousInventoryId"));
            Assert.Equal(new DateTime(start.Year, start.Month, 1), order.Date("startDate"));
            app.WaitFor<PreviewAgreementViewModel>();
        }

        /// <summary>
        /// Move to another centre: choosing the current centre is refused. Another centre, dates,
        /// product type and description then raise a CRM ticket.
        /// </summary>
        [Fact]
        public async Task AMoveToAnotherCentreRefusesTheCurrentCentreAndRaisesACrmTicket()
        {
            await using var app = await SignedInApp.StartAsync();
            var picker = Choose<MoveToAnotherCentrePickerViewModel>(app, OpenAction(app, "MoveToAnotherCenter"), "Suite 210");
            // Searches "London" and picks London Bridge, which is the agreement's current centre.
            PickCentre(app, picker, "London", "London Bridge");
            Alert(app, "Error | This is the current centre. Please choose a different centre.");

            PickCentre(app, picker, "Canary", "Canary Wharf");
            var page = app.WaitFor<MoveToAnotherCentreDetailViewModel>();
            // The title joins the centre's name and the centre number 1002 that the ticket's XML
            // repeats.
            Assert.Equal("Canary Wharf 1002", page.NewCenterToMoveTitle);
            var start = DateTime.Today.AddMonths(2);
            app.Host.Invoke(() =>
            {
                page.StartDate.Value = new DateTime(start.Year, start.Month, 1);
                // Eleven months after the start, to that month's end, gives a twelve-month term.
                page.EndDate.Value = MonthEnd(start.AddMonths(11));
                page.SelectedProductType = page.ProductTypes.Single(type => type.ProductTypeName == "Office");
                page.Description.Value = "Needs a larger office near the river";
            });
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            Run(app, page.ContinueCommand);
            var ticket = SubmitWithFile(app, "move-request.pdf");

            Alert(app, "Success | The move to another centre has been submitted.");
            Assert.Equal("Agreements / Transfers to Another Centre", ticket.Str("description"));
            Assert.Contains("<newCentreNumber>1002</newCentreNumber>", ticket.Str("xmlContent"));
            Assert.Contains("Move to Canary Wharf 1002 - Needs a larger office near the river", ticket.Str("xmlContent"));
            // After a CRM ticket the flow returns to the agreement list, unlike the order flows
            // that go to the preview.
            app.WaitFor<SelectAgreementViewModel>();
        }

        /// <summary>
        /// Product change: an end date before the start is refused, then a valid term raises a CRM
        /// ticket naming the new product type.
        /// </summary>
        [Fact]
        public async Task AProductChangeRefusesAnEndBeforeTheStartAndRaisesACrmTicket()
        {
            await using var app = await SignedInApp.StartAsync();
            var page = Choose<ChangeProductViewModel>(app, OpenAction(app, "ChangeProduct"), "Suite 210");
            var start = DateTime.Today.AddMonths(2);
            app.Host.Invoke(() =>
            {
                page.SelectedProductType = page.ProductTypes.Single(type => type.ProductTypeName == "Virtual Office");
                page.StartDate.Value = new DateTime(start.Year, start.Month, 1);
                // Ten days before the start date, so the end precedes the start.
                page.EndDate.Value = new DateTime(start.Year, start.Month, 1).AddDays(-10);
            });
            // The error is on EndDate and shows at once after the Invoke.
            Assert.Equal("The end date must be after the start date.", Assert.Single(page.EndDate.Errors));
            Assert.False(page.ContinueCommand.CanExecute());

            app.Host.Invoke(() => page.EndDate.Value = MonthEnd(start.AddMonths(11)));
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            Run(app, page.ContinueCommand);
            var ticket = SubmitWithFile(app, "change.pdf");

            Alert(app, "Success | The product change has been submitted.");
            Assert.Equal("Internal Moves (Exceptions only)/VO Change Product", ticket.Str("description"));
            Assert.Contains("<productTypeName>Virtual Office</productTypeName>", ticket.Str("xmlContent"));
            app.WaitFor<SelectAgreementViewModel>();
        }

        /// <summary>
        /// Upgrade or downgrade: the variants on offer leave out the current one, and the chosen
        /// variant and description reach the CRM ticket.
        /// </summary>
        [Fact]
        public async Task AnUpgradeRaisesACrmTicketForTheChosenVariant()
        {
            await using var app = await SignedInApp.StartAsync();
            var page = Choose<UpgradeDowngradeProductViewModel>(app, OpenAction(app, "UpgradeDowngradeProduct"), "Suite 210");
            Assert.Equal("Office - Standard", page.CurrentProductVariantTypeName);
            // The current Standard variant is not in the list; First is Premium.
            Assert.Equal(new[] { "Office - Premium", "Office - Executive" }, page.ProductVariantTypes.Select(variant => variant.ProductVariantName));
            var start = DateTime.Today.AddMonths(2);
            app.Host.Invoke(() =>
            {
                page.StartDate.Value = new DateTime(start.Year, start.Month, 1);
                page.EndDate.Value = MonthEnd(start.AddMonths(11));
                page.SelectedProductVariantType = page.ProductVariantTypes.First();
                page.Description.Value = "Premium fit-out from the spring";
            });
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            Run(app, page.ContinueCommand);
            var ticket = SubmitWithFile(app, "upgrade.pdf");

            Alert(app, "Success | The upgrade or downgrade has been submitted.");
            Assert.Equal("Internal Moves (Exceptions only)/VO Upgrades/Downgrade", ticket.Str("description"));
            Assert.Contains("Office - Premium", ticket.Str("xmlContent"));
            Assert.Contains("Premium fit-out from the spring", ticket.Str("xmlContent"));
            app.WaitFor<SelectAgreementViewModel>();
        }

        /// <summary>
        /// Early termination: the page, the reason step, an optional file and a summary of the
        /// server's exit fees. One fee is waived, and the confirmed termination, the cancelled
        /// booking and the kept fee are checked.
        /// </summary>
        [Fact]
        public async Task AnEarlyTerminationShowsTheServersExitFeesAndIsConfirmedWithTheFeesKept()
        {
            await using var app = await SignedInApp.StartAsync();
            var page = Choose<RequestToEarlyTerminateViewModel>(app, OpenAction(app, "RequestToEarlyTerminate"), "Suite 210");
            Assert.False(page.ContinueCommand.CanExecute());
            // The end of next month is a month end about one month out.
            var end = MonthEnd(DateTime.Today.AddMonths(1));
            app.Host.Invoke(() => page.EndDate.Value = end);
            Assert.True(app.Until(() => page.ContinueCommand.CanExecute()));
            Run(app, page.ContinueCommand);

            var reason = app.WaitFor<ReasonViewModel>();
            // The reasons load only after the requester is chosen, hence the wait that follows.
            app.Host.Invoke(() => reason.SelectedTerminationRequester = reason.TerminationRequesters.First()); // customer-initiated
            Assert.True(app.Until(() => reason.TerminationReasons?.Any() == true));
            Assert.Equal(new[] { "Downsizing", "Relocating to another city" }, reason.TerminationReasons.Select(item => item.Description));
            app.Host.Invoke(() =>
            {
                reason.SelectedTerminationReason = reason.TerminationReasons.First();
                // The business case entered here is stored as the termination's comments.
                reason.BusinessCaseId.Value = "BC-77";
            });
            Assert.True(app.Until(() => reason.ContinueCommand.CanExecute()));
            Run(app, reason.ContinueCommand);

            var file = app.WaitFor<AmendAgreementAddFileViewModel>();
            Assert.True(app.Until(() => file.ContinueCommand.CanExecute())); // the document is optional for this reason
            // AttachFile returns the file's path. Its file URI is what the attachment's Url must
            // equal.
            var notice = app.AttachFile("termination-notice.pdf", "signed notice");
            Run(app, file.ContinueCommand);
            var summary = app.WaitFor<SummaryConfirmationViewModel>();
            Assert.Equal(new[] { "Short notice fee", "Early termination fee" }, summary.TerminationExitFees.Select(fee => fee.Name));
            // Unticking the first fee, the short notice fee, leaves only the early termination
            // fee, the one sale found afterwards.
            app.Host.Invoke(() => summary.TerminationExitFees.First().IncludeExitFee = false); // waived
            Run(app, summary.SubmitCommand);

            Alert(app, "Success | The early termination request has been submitted.");
            var termination = app.Backend.Store.Set("terminations").Single();
            Assert.Equal("Confirmed", termination.Str("status"));
            Assert.Equal(12, termination.Int("terminationReasonId"));
            Assert.Equal("BC-77", termination.Str("comments"));
            var attachment = Assert.Single(termination.Objs("attachments"));
            Assert.Equal((new Uri(notice).AbsoluteUri, "termination-notice.pdf"), (attachment.Str("Url"), attachment.Str("Description")));
            var booking = app.Backend.Store.Find("bookings", "610004");
            Assert.Equal("12020", booking.Str("saleStatus")); // cancel scheduled
            // The booking ends the day after the chosen end date.
            Assert.Equal(end.AddDays(1), booking.Date("endDate"));
            var fee = app.Backend.Store.Set("sales").Last();
            Assert.Equal("Early termination fee", fee.Str("comments"));
            app.WaitFor<NavigationItemViewModel>();
        }

        /// <summary>
        /// Full cancellation has no page of its own. Continue opens a confirmation dialog, and
        /// submitting cancels the chosen agreement.
        /// </summary>
        [Fact]
        public async Task AFullCancellationIsConfirmedAndCancelsTheAgreement()
        {
            await using var app = await SignedInApp.StartAsync();
            var select = OpenAction(app, "RequestFullCancelation");
            // The list order is Suite 212 then Suite 211, so First picks Suite 212.
            Assert.Equal(new[] { "Office Suite 212", "Office Suite 211" }, select.Agreements.Select(agreement => agreement.Title));
            app.Host.Invoke(() => select.SelectedAgreement = select.Agreements.First());
            Run(app, select.ContinueCommand);

            var confirmation = app.Dialog<ConfirmationDialogWithDescriptionViewModel>();
            // The description names the company contact the email goes to.
            Assert.EndsWith("An email will be sent to alice.smith@northwind.example", confirmation.Description);
            Run(app, confirmation.SubmitCommand);

            Alert(app, "Success | Office Suite 212 has been cancelled.");
            var termination = app.Backend.Store.Set("terminations").Single();
            // Booking 610010 is Suite 212's, the agreement picked above.
            Assert.Equal("610010", termination.Str("bookingId"));
            Assert.Equal("Confirmed", termination.Str("status"));
            Assert.Equal("12020", app.Backend.Store.Find("bookings", "610010").Str("saleStatus"));
            app.WaitFor<NavigationItemViewModel>();
        }

        /// <summary>Customer → AmendAgreement (choosing the company, Northwind unless named, in the picker) → the action; the agreement list, loaded.</summary>
        private static SelectAgreementViewModel OpenAction(SignedInApp app, string action, string company = "Northwind Traders Ltd")
        {
            // Opens the customer picker from the Customer category's AmendAgreement entry.
            app.Open<CustomerPickerViewModel>("Customer", "AmendAgreement");
            app.ChooseCompany(company);
            var actions = app.WaitFor<NavigationItemViewModel>();
            // The action list loads asynchronously, so the test waits for the action's title
            // before selecting it.
            Assert.True(app.Until(() => actions.Children.Any(item => item.Title == action)));
            app.Host.Invoke(() => actions.SelectedItem = actions.Children.Single(item => item.Title == action));
            var select = app.WaitFor<SelectAgreementViewModel>();
            // Returns only when loading has finished and the list exists, so callers can read
            // Agreements at once.
            Assert.True(app.Until(() => !select.IsBusy && select.Agreements != null));
            return select;
        }

        /// <summary>Ticks the agreement whose title contains the text and continues; the action's page.</summary>
        private static T Choose<T>(SignedInApp app, SelectAgreementViewModel select, string title) where T : class
        {
            // Single throws unless exactly one title contains the text, so the text must name one
            // agreement only.
            app.Host.Invoke(() => select.SelectedAgreement = select.Agreements.Single(agreement => agreement.Title.Contains(title)));
            Run(app, select.ContinueCommand);
            return app.WaitFor<T>();
        }

        /// <summary>Searches the centre picker and continues with the centre of that name.</summary>
        private static void PickCentre(SignedInApp app, MoveToAnotherCentrePickerViewModel picker, string text, string name)
        {
            app.Host.Invoke(() =>
            {
                // The filter and the search run in the same Invoke. SearchCommand is cast to
                // ICommand and given the text as its parameter.
                picker.Filter = text;
                ((ICommand)picker.SearchCommand).Execute(text);
            });
            // Waits for the search to finish and the named centre to appear among the results.
            Assert.True(app.Until(() => !picker.IsBusy && picker.GroupedAndFilteredCentres?.Any(centre => centre.Name == name) == true));
            app.Host.Invoke(() => picker.ItemSelectedCommand.Execute(picker.GroupedAndFilteredCentres.First(centre => centre.Name == name)));
            // Continues only once the selection has landed and Continue can run.
            Assert.True(app.Until(() => picker.SelectedCentre?.Name == name && ((ICommand)picker.ContinueCommand).CanExecute(null)));
            Run(app, picker.ContinueCommand);
        }

        /// <summary>The file step (the file required), then the confirmation; the CRM ticket the server stored.</summary>
        private static JsonObject SubmitWithFile(SignedInApp app, string fileName)
        {
            var file = app.WaitFor<AmendAgreementAddFileViewModel>();
            // Before any file is attached the step refuses to continue, which is the rule for CRM
            // requests.
            Assert.False(file.ContinueCommand.CanExecute());
            app.AttachFile(fileName, "signed request");
            Assert.True(app.Until(() => file.ContinueCommand.CanExecute()));
            Run(app, file.ContinueCommand);
            var confirmation = app.Dialog<AmendAgreementConfirmationDialogViewModel>();
            Assert.Equal("A ticket will be created for this request.", confirmation.CrmTicketInfo);
            Run(app, confirmation.ConfirmCommand);
            // Waits for a ticket whose attachment path ends in "/" plus this file's name, so a
            // ticket from an earlier step in the same test is not mistaken for it.
            Assert.True(app.Until(() => app.Backend.Store.Set("serviceRequests").Any(ticket => ticket.Strs("attachments").Any(path => path.EndsWith("/" + fileName)))));
            var stored = app.Backend.Store.Set("serviceRequests").Last();
            Assert.Equal(Northwind, stored.Str("accountId"));
            return stored;
        }

        /// <summary>Whether each can-execute change of the command from now on is raised on the main thread, where the bound button reads it.</summary>
        private static Func<bool> RaisedOnMainThread(SignedInApp app, ICommand command)
        {
            // Starts true and is ANDed with each raise, so one raise off the main thread makes it
            // false for good. If no raise happens, it stays true.
            var onMainThread = true;
            // The handler is never removed. It keeps watching until the app is disposed.
            command.CanExecuteChanged += (sender, e) => onMainThread &= app.Host.MainThread.IsCurrent;
            return () => onMainThread;
        }

        /// <summary>
        /// Works for commands declared as any type that implements ICommand, and always passes null
        /// as the parameter.
        /// </summary>
        private static void Run(SignedInApp app, object command) => app.Host.Invoke(() => ((ICommand)command).Execute(null));

        /// <summary>Waits until the alert shows ("Title | Message").</summary>
        private static void Alert(SignedInApp app, string alert) =>
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: " + alert)), $"no alert {alert}:\n{string.Join("\n", app.Host.Lines)}");

        /// <summary>
        /// Keeps the year and month and takes their day count, so any date in February of a leap
        /// year gives the 29th.
        /// </summary>
        private static DateTime MonthEnd(DateTime date) => new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
    }
}
