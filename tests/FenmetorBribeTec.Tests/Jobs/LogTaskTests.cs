/*
 * Drives the company log-task flow end to end against the stub server. Each test picks a company
 * under Customer → LogTask, opens a task from its menu and fills the form, then passes the file
 * step and the confirmation popup and submits. The helpers form a chain: OpenTask waits for the
 * task page to settle, Continue leads to the file step, ContinueFile returns the dialog view model
 * found in the newest popup, and Submit returns the newest stored service request. The tests check
 * that invalid input shows its message and keeps Continue off, then check the fields and
 * attachments the server stored. The company stays chosen after a submit, so OpenLogTaskMenu can
 * reach the menu again for a second task in the same app.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Core.ViewModels.LogTask.Company;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>
    /// The company's log-task menu; each task's form, its file step and confirmation,
    /// then the CRM case the server creates from what was typed.
    /// </summary>
    [Collection("Forms")]
    public class LogTaskTests
    {
        /// <summary>
        /// The account id expected in the rule-template query and on every case created for the
        /// chosen company.
        /// </summary>
        private const string Northwind = "3f2a9c1e-7b4d-4e8a-9c2f-1a5b6d7e8f90";

        [Fact]
        public async Task APaymentAllocationNeedsAnAmountAndItsProofOfPaymentAndReachesTheServer()
        {
            await using var app = await SignedInApp.StartAsync();
            app.Open<CustomerPickerViewModel>("Customer", "LogTask");
            app.ChooseCompany("Northwind Traders Ltd");
            var menu = app.WaitFor<NavigationItemViewModel>();
            // The whole menu is compared in order, so adding, removing or reordering a task breaks
            // this line.
            Assert.Equal(new[] { "PaymentAllocation", "RequestRetainerTransfer", "BookingCorrection", "NumberOfOccupants", "SetUpTaxExemptions" }, menu.Children.Select(item => item.Title));

            var task = OpenTask<PaymentAllocationViewModel>(app, menu, "PaymentAllocation");
            // Journal holds each request the stub server received, so opening the task must have
            // fetched the rule templates with both the submission name and the company's account
            // id in the query string.
            Assert.Contains(app.Backend.Journal(), e => e.Path.EndsWith("/ruletemplates") && e.Query.Contains("query.Submission=CompanyLogTaskPaymentAllocation") && e.Query.Contains("query.accountId=" + Northwind));
            Assert.Equal("£", task.CurrencySymbol);
            app.Host.Invoke(() =>
            {
                task.InvoiceNumber.Value = "INV-1001-00041";
                task.PaymentDate.Value = DateTime.Today.AddDays(-1);
                // Zero is set first so that the next assert sees the greater-than-zero message
                // before a valid amount replaces it.
                task.Amount.Value = 0m;
                task.PaymentReference.Value = "BACS 99812";
                task.Description.Value = "Paid twice, please allocate to the March invoice";
            });

            // An amount of nothing: its message, and Continue stays off.
            Assert.Contains("The amount must be greater than zero.", task.Amount.Errors);
            Assert.False(task.ContinueCommand.CanExecute());
            app.Host.Invoke(() => task.Amount.Value = 120.5m);
            var file = Continue(app, task);

            // The proof of payment is mandatory: without it Continue stays off and sends nothing.
            Assert.False(file.ContinueCommand.CanExecute());
            // Nothing may reach the CRM endpoint while the file step is still blocked.
            Assert.DoesNotContain(app.Requests(), request => request.Contains("servicerequests/crm"));
            app.AttachFile("proof.pdf", "remittance advice");
            var confirm = ContinueFile(app, file);
            Assert.Equal("Do you want to allocate the payment to invoice INV-1001-00041?", confirm.Description);

            // Submit returns the stored case as a JsonObject, and Str reads one of its string
            // fields.
            var case_ = Submit(app, confirm, "The payment allocation has been submitted.");
            Assert.Equal("1054", case_.Str("subCategoryId"));
            Assert.Equal(Northwind, case_.Str("accountId"));
            Assert.Equal("1001", case_.Str("locationNumber"));
            Assert.Contains("<invoiceNumber>INV-1001-00041</invoiceNumber>", case_.Str("xmlContent"));
            // The decimal 120.5m is written as 120.5 and is not padded to two places.
            Assert.Contains("<amount>120.5</amount>", case_.Str("xmlContent"));
            Assert.Contains("<paymentReference>BACS 99812</paymentReference>", case_.Str("xmlContent"));
            // The stub stores an attachment under attachments/{case id}/{file name}, so decoding
            // its bytes as UTF-8 must give back the text that was attached.
            Assert.Equal("remittance advice", Encoding.UTF8.GetString(app.Backend.Store.Files[$"attachments/{case_.Str("id")}/proof.pdf"].Data));
        }

        [Fact]
        public async Task ARetainerTransferNeedsAValidEmailAndABookingCorrectionABookingNumber()
        {
            await using var app = await SignedInApp.StartAsync();
            app.Open<CustomerPickerViewModel>("Customer", "LogTask");
            app.ChooseCompany("Northwind Traders Ltd");

            var transfer = OpenTask<RequestRetainerTransferViewModel>(app, app.WaitFor<NavigationItemViewModel>(), "RequestRetainerTransfer");
            Assert.Contains("Company moved to another centre", transfer.Reasons.Select(reason => reason.Name));
            app.Host.Invoke(() =>
            {
                // The value has no @, so the email validator rejects it.
                transfer.Email.Value = "accounts.contoso";
                transfer.SelectedReason = transfer.Reasons.First();
                transfer.Description.Value = "Move the deposit to Contoso Consulting";
            });
            Assert.Contains("Please enter a valid email address.", transfer.Email.Errors);
            Assert.False(transfer.ContinueCommand.CanExecute());
            app.Host.Invoke(() => transfer.Email.Value = "accounts@contoso.example");
            // ContinueFile succeeds with no file attached, so this task's file step does not
            // require one.
            var transferCase = Submit(app, ContinueFile(app, Continue(app, transfer)), "The retainer transfer request has been submitted.");
            Assert.Equal("1102", transferCase.Str("subCategoryId"));
            // The comparison is exact, so the xml holds only the email and description elements,
            // in that order, and the chosen reason is not part of it.
            Assert.Equal("<root><email>accounts@contoso.example</email><description>Move the deposit to Contoso Consulting</description></root>", transferCase.Str("xmlContent"));

            // After Submit the app is back on the category page, and OpenLogTaskMenu reopens the
            // menu without choosing the company again.
            var correction = OpenTask<BookingCorrectionViewModel>(app, OpenLogTaskMenu(app), "BookingCorrection");
            app.Host.Invoke(() =>
            {
                // BK-12 is not a positive number, which produces the message checked below.
                correction.TitanBookingReference.Value = "BK-12";
                correction.SelectedReason = correction.Reasons.Single(reason => reason.Name == "Wrong dates");
                correction.Description.Value = "Starts on the 1st, not the 3rd";
            });
            Assert.Contains("Please enter a positive number.", correction.TitanBookingReference.Errors);
            Assert.False(correction.ContinueCommand.CanExecute());
            app.Host.Invoke(() => correction.TitanBookingReference.Value = "70011");
            var correctionCase = Submit(app, ContinueFile(app, Continue(app, correction)), "The booking correction has been submitted.");
            Assert.Equal("1108", correctionCase.Str("subCategoryId"));
            // The typed booking reference is sent in the saleId element.
            Assert.Contains("<saleId>70011</saleId>", correctionCase.Str("xmlContent"));
            Assert.Contains("<description>Starts on the 1st, not the 3rd</description>", correctionCase.Str("xmlContent"));
        }

        [Fact]
        public async Task TheNumberOfOccupantsAndATaxExemptionWithItsDocumentReachTheServer()
        {
            await using var app = await SignedInApp.StartAsync();
            app.Open<CustomerPickerViewModel>("Customer", "LogTask");
            app.ChooseCompany("Northwind Traders Ltd");

            var occupants = OpenTask<NumberOfOccupantsViewModel>(app, app.WaitFor<NavigationItemViewModel>(), "NumberOfOccupants");
            // The effective date is already set to today when the page opens.
            Assert.Equal(DateTime.Today, occupants.EffectiveDate.Value);
            app.Host.Invoke(() =>
            {
                occupants.TitanBookingReference.Value = "70011";
                occupants.NumberOfOccupants.Value = 6;
            });

            // The description is required: Continue stays off until it is typed.
            Assert.False(occupants.ContinueCommand.CanExecute());
            app.Host.Invoke(() => occupants.Description.Value = "Two more desks from Monday");
            var occupantsCase = Submit(app, ContinueFile(app, Continue(app, occupants)), "The number of occupants has been submitted.");
            Assert.Equal("1110", occupantsCase.Str("subCategoryId"));
            // Both elements must sit next to each other in this order.
            Assert.Contains("<saleId>70011</saleId><numberOfOccupants>6</numberOfOccupants>", occupantsCase.Str("xmlContent"));

            var tax = OpenTask<SetUpTaxExemptionsViewModel>(app, OpenLogTaskMenu(app), "SetUpTaxExemptions");
            app.Host.Invoke(() => tax.Description.Value = "Charity, exempt from VAT from April");
            var file = Continue(app, tax);
            // The prompt calls the document optional, but one is attached so that the upload can
            // be checked.
            Assert.Equal("Attach the tax exemption document (optional).", file.Description);
            app.AttachFile("exemption.pdf", "certificate");
            var taxCase = Submit(app, ContinueFile(app, file), "The tax exemption request has been submitted.");
            Assert.Equal("1064", taxCase.Str("subCategoryId"));
            // The two fields are joined, so the check passes whether the text lands in the xml or
            // in the case's description field.
            Assert.Contains("Charity, exempt from VAT from April", taxCase.Str("xmlContent") + taxCase.Str("description"));
            Assert.Equal("certificate", Encoding.UTF8.GetString(app.Backend.Store.Files[$"attachments/{taxCase.Str("id")}/exemption.pdf"].Data));
        }

        /// <summary>The task's item in the log-task menu: its page, once the server's rules are in its fields.</summary>
        private static T OpenTask<T>(SignedInApp app, NavigationItemViewModel menu, string title) where T : BaseViewModel
        {
            // Setting SelectedItem to a child is what navigates to that task's page.
            app.Host.Invoke(() => menu.SelectedItem = menu.Children.Single(item => item.Title == title));
            var task = app.WaitFor<T>();
            // Description is read by reflection because T is only known to be a BaseViewModel; if
            // a page has no such property, GetProperty returns null and the GetValue call throws.
            Assert.True(app.Until(() => !task.IsBusy && task.GetType().GetProperty("Description").GetValue(task) != null));
            return task;
        }

        /// <summary>After a task: Customer → LogTask again (the company stays chosen).</summary>
        private static NavigationItemViewModel OpenLogTaskMenu(SignedInApp app)
        {
            // A submit ends on the category page, which is where the LogTask item is selected
            // again.
            var category = app.WaitFor<CategoryViewModel>();
            app.Host.Invoke(() => category.SelectedItem = category.Items.Single(item => item.Title == "LogTask"));
            return app.WaitFor<NavigationItemViewModel>();
        }

        /// <summary>Continue on the task's form: its file step.</summary>
        private static LogTaskAddFileViewModel Continue<T>(SignedInApp app, LogTaskBaseViewModel<T> task) where T : Fenmetor.BribeTec.Common.BusinessRuleEngine.BreMetadataBase
        {
            // Continue is executed only once it is enabled, and the test fails if it never becomes
            // enabled.
            Assert.True(app.Until(() => task.ContinueCommand.CanExecute()));
            // The command is run through ICommand with a null parameter.
            app.Host.Invoke(() => ((ICommand)task.ContinueCommand).Execute(null));
            return app.WaitFor<LogTaskAddFileViewModel>();
        }

        /// <summary>Continue on the file step: the confirmation dialog.</summary>
        private static ConfirmationDialogWithDescriptionViewModel ContinueFile(SignedInApp app, LogTaskAddFileViewModel file)
        {
            Assert.True(app.Until(() => file.ContinueCommand.CanExecute()));
            app.Host.Invoke(() => ((ICommand)file.ContinueCommand).Execute(null));
            // The confirmation opens as a popup rather than as a page, so the test waits for one
            // to appear.
            Assert.True(app.Until(() => app.Host.Popups.Any()));
            // The newest popup's element tree is searched for the first binding context of the
            // dialog type; First throws if there is none.
            return app.Host.Invoke(() => (ConfirmationDialogWithDescriptionViewModel)SignedInApp.Descendants(app.Host.Popups.Last())
                .Select(element => element.BindingContext).First(context => context is ConfirmationDialogWithDescriptionViewModel));
        }

        /// <summary>Submits in the confirmation dialog: the success message, the return to the category and the case the server created.</summary>
        private static System.Text.Json.Nodes.JsonObject Submit(SignedInApp app, ConfirmationDialogWithDescriptionViewModel confirm, string success)
        {
            // The journal count is taken before submitting, so Requests(before) sees only the
            // requests this submit caused.
            var before = app.Backend.Journal().Count;
            app.Host.Invoke(() => ((ICommand)confirm.SubmitCommand).Execute(null));
            // If the success alert never appears, the host's output lines are given as the failure
            // message.
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Success | " + success)), string.Join("\n", app.Host.Lines));
            app.WaitFor<CategoryViewModel>();
            Assert.Contains("POST /operations/api/v1/servicerequests/crm 200", app.Requests(before));
            // The store is read under its Gate lock, and the last entry of serviceRequests is
            // taken as the case this submit created.
            lock (app.Backend.Store.Gate)
            {
                var created = app.Backend.Store.Set("serviceRequests").Last();
                // The case's requester must be the signed-in user.
                Assert.Equal("jane.doe@corp.example", created.Str("requesterEmail"));
                return created;
            }
        }
    }
}
