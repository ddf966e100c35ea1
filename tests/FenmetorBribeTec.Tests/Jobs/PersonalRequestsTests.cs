/*
 * Exercises requests the user makes under Personal against the stub server. The first test checks
 * the WorldKey PIN view and the request for a new PIN. The second sends an expense inquiry with a
 * receipt through the form, the file step and the confirmation. The third checks that the training
 * item opens its web link. Results are checked both on screen through PersonalSteps.Texts and in
 * the stub server's store, read under its Gate lock.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.ExpenseInquiry;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>The WorldKey PIN pages, an expense inquiry with a receipt, the training link.</summary>
    [Collection("Forms")]
    public class PersonalRequestsTests
    {
        [Fact]
        public async Task ViewShowsThePinTheServerHoldsAndRequestShowsTheNewOneItIssued()
        {
            await using var app = await SignedInApp.StartAsync();

            var view = app.Open<WorldKeyPinViewModel>("Personal", "WorldKeyPin", "ViewMyWorldKeyPin");
            // The view shows the PIN the stub server already holds for this user.
            Assert.True(app.Until(() => view.WorldKeyPin == "482913"));
            Assert.Contains("482913", PersonalSteps.Texts(app));

            var request = PersonalSteps.Open<WorldKeyPinViewModel>(app, "Personal", "WorldKeyPin", "RequestNewWorldKeyPIN");
            Assert.True(app.Until(() => request.WorldKeyPin != null));
            lock (app.Backend.Store.Gate)
            {
                // Only this user's PINs are taken; after the request, exactly one of them is not
                // deleted, it equals the PIN shown, and the old PIN is marked deleted.
                var pins = app.Backend.Store.Set("worldKeyPins").Where(pin => pin.Str("email") == "91001@staff-mail.example").ToList();
                Assert.Equal(request.WorldKeyPin, pins.Single(pin => !pin.Bool("isDeleted")).Str("worldKeyPin"));
                Assert.True(pins.Single(pin => pin.Str("worldKeyPin") == "482913").Bool("isDeleted"));
            }

            Assert.Contains(request.WorldKeyPin, PersonalSteps.Texts(app));
        }

        [Fact]
        public async Task AnExpenseInquiryWithAReceiptReachesTheServerAndTheSuccessMessageShows()
        {
            await using var app = await SignedInApp.StartAsync();
            var inquiry = app.Open<ExpenseInquiryViewModel>("Personal", "ExpenseInquiry");
            // The currency defaults to GBP once the page has loaded its data.
            Assert.True(app.Until(() => inquiry.SelectedCurrency.Value?.Id == "GBP"));

            // An amount that is not a number keeps Continue off.
            app.Host.Invoke(() => inquiry.Amount.Value = "forty");
            // Text that does not parse as a number leaves Continue disabled.
            Assert.False(((ICommand)inquiry.ContinueCommand).CanExecute(null));

            app.Host.Invoke(() =>
            {
                inquiry.Amount.Value = "42.5";
                ((ICommand)inquiry.UnfocusedAmountCommand).Execute(null);
                inquiry.ClaimReference = "CLM-7";
                inquiry.Description = "Taxi to the client";
                ((ICommand)inquiry.ContinueCommand).Execute(null);
            });

            // No file yet, no Continue; then the receipt.
            var files = app.WaitFor<AddFileDocumentViewModel>();
            // The receipt is required, so Continue is off until a file is attached.
            Assert.False(files.ContinueCommand.CanExecute(null));
            app.AttachFile("receipt.pdf", "taxi receipt 42.50");
            Assert.True(app.Until(() => files.ContinueCommand.CanExecute(null)));
            app.Host.Invoke(() => files.ContinueCommand.Execute(null));

            var confirmation = app.WaitFor<ExpenseInquiryConfirmationViewModel>();
            Assert.Contains("42.50", PersonalSteps.Texts(app));
            app.Host.Invoke(() => confirmation.SubmitCommand.Execute(null));

            var translator = app.Host.Resolve<ITranslator>();
            // The expected alert is built from translated keys, so the check does not depend on
            // the display language.
            Assert.True(app.Until(() => app.Host.Lines.Contains($"alert: {translator.Translate("Success")} | {translator.Translate("ExpenseInquirySubmitSuccess")}")));
            app.WaitFor<CategoryViewModel>();
            lock (app.Backend.Store.Gate)
            {
                // The ticket is found by its claim reference, and ?. with == true skips tickets
                // that have no xmlContent.
                var stored = app.Backend.Store.Set("serviceRequests").Single(ticket => ticket.Str("xmlContent")?.Contains("CLM-7") == true);
                Assert.Equal("jane.doe@corp.example", stored.Str("requesterEmail"));
                Assert.Contains("<Description3>42.50</Description3>", stored.Str("xmlContent"));
                Assert.Contains("receipt.pdf", stored.Str("xmlContent"));
                // The attachments array holds exactly one path, relative to the attachments/
                // folder of the file store.
                var path = stored.Arr("attachments").Single().ToString();
                Assert.Equal("taxi receipt 42.50", Encoding.UTF8.GetString(app.Backend.Store.Files["attachments/" + path].Data));
            }
        }

        [Fact]
        public async Task TrainingOpensTheItemsLink()
        {
            await using var app = await SignedInApp.StartAsync();
            var personal = app.Open<CategoryViewModel>("Personal");
            Assert.True(app.Until(() => personal.Items.Any(item => item.Title == "Training")));
            // The link's web address is read before the item is tapped, so that it can be compared
            // with the host's output.
            var link = personal.Items.Single(item => item.Title == "Training").Link.Web;

            app.Host.Invoke(() => personal.SelectedItem = personal.Items.Single(item => item.Title == "Training"));
            Assert.True(app.Until(() => app.Host.Lines.Contains($"open: {link}")));
            // Opening the link does not navigate, so the category page stays current.
            Assert.Same(personal, app.Host.CurrentViewModel);
        }
    }
}
