/*
 * Exercises a chosen company's documents-and-e-mails list. It filters the list by text, by
 * category and by a date range. It opens a document through its download address and an e-mail
 * with its attachment, uploads a document in three steps, and switches company from the page
 * header. OpenDocuments picks the company in the picker and waits for the first results. Names
 * reads the filtered list the page shows, and Download fetches an address with a bearer token
 * issued by the backend. Each test starts its own app; checks combine view-model state, app.Host
 * output lines, the backend request journal and the backend store.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddEfile;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Client.Core.ViewModels.Documents;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>A company's documents and e-mails, opening one, uploading a document.</summary>
    [Collection("Forms")]
    public class CompanyDocumentsTests
    {
        /// <summary>
        /// Account id of the chosen company, matched against request queries and stored records.
        /// </summary>
        private const string Northwind = "3f2a9c1e-7b4d-4e8a-9c2f-1a5b6d7e8f90";

        [Fact]
        public async Task TheCompanysDocumentsAreListedFilteredAndFollowTheCompanyChosenInTheHeaderAndAReversedDateRangeCannotBeApplied()
        {
            await using var app = await SignedInApp.StartAsync();
            var documents = OpenDocuments(app);
            // HasCustomerContext is true because the page was reached with a company chosen; its
            // SelectedAccount is that company.
            Assert.True(documents.HasCustomerContext);
            Assert.Equal("Northwind Traders Ltd", documents.Context.SelectedAccount.Name);
            // Both documents and e-mails are expected in this exact order, so the assertion also
            // checks the ordering the page applies.
            Assert.Equal(new[] { "E-mail: extra desks for Suite 210", "Welcome letter", "Office agreement, Suite 210", "KYC: director passport" }, Names(documents));

            app.Host.Invoke(() =>
            {
                // "welcome" matches "Welcome letter", so the text filter ignores case.
                documents.Filter = "welcome";
                documents.FilterCommand.Execute(null);
            });
            Assert.Equal(new[] { "Welcome letter" }, Names(documents));
            app.Host.Invoke(() =>
            {
                // Clearing the text and reapplying the filter restores the full list before the
                // filter dialog is opened.
                documents.Filter = "";
                documents.FilterCommand.Execute(null);
                documents.OpenFilterCommand.Execute(null);
            });
            Assert.True(app.Until(() => app.Host.Popups.Any()));
            // The dialog is the last popup; its BindingContext is the filter view model.
            var filter = (DocumentsAndEmailsFilterDialogViewModel)app.Host.Popups.Last().BindingContext;

            app.Host.Invoke(() =>
            {
                // Ten days before the start, the end date fails validation, and Apply cannot run
                // while that error stands.
                filter.FromDate = DateTime.Today;
                filter.ToDate = DateTime.Today.AddDays(-10);
            });
            Assert.Equal(new[] { "The end date must be after the start date." }, filter.ToDateValidatable.Errors);
            Assert.False(((ICommand)filter.ApplyCommand).CanExecute(null));

            app.Host.Invoke(() =>
            {
                // The dates are cleared so that only the category filter is applied.
                filter.FromDate = null;
                filter.ToDate = null;
                filter.SelectedDocumentCategory = filter.DocumentCategories.Single(category => category.Description == "KYC documents");
                ((ICommand)filter.ApplyCommand).Execute(null);
            });
            // The list reloads asynchronously, so the test polls until only the KYC document
            // remains.
            Assert.True(app.Until(() => Names(documents).SequenceEqual(new[] { "KYC: director passport" })));
            // Each applied filter becomes a chip, and its Value is the category description.
            Assert.Equal(new[] { "KYC documents" }, documents.FiltersApplied.Select(chip => chip.Value));
            // The category filter reaches the server as query parameters; the trailing "&" shows
            // that further parameters follow categoryId.
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/efiles/api/v1/efiles" && entry.Query.Contains($"query.accountId={Northwind}&query.categoryId=10&"));
            // Applying closes the dialog.
            Assert.Empty(app.Host.Popups);

            // The header's customer button: another company of the centre, chosen in the picker.
            app.Host.Invoke(() => documents.CustomerPickerCommand.Execute(null));
            var picker = app.WaitFor<CustomerPickerViewModel>();
            // The picker must finish loading and list the other company before it can be selected.
            Assert.True(app.Until(() => !picker.IsBusy && picker.SearchResult.Any(group => group.Name == "Contoso Consulting")));
            // The command takes the group's Item, not the group.
            app.Host.Invoke(() => picker.ItemSelectedCommand.Execute(picker.SearchResult.Single(group => group.Name == "Contoso Consulting").Item));
            // Continue is enabled only once the selection has registered.
            Assert.True(app.Until(() => picker.ContinueCommand.CanExecute(null)));
            app.Host.Invoke(() => picker.ContinueCommand.Execute(null));
            // Continuing returns to the same list instance rather than a new page, and that
            // instance reloads for the newly chosen company.
            Assert.Same(documents, app.WaitFor<DocumentsAndEmailsViewModel>());
            Assert.True(app.Until(() => Names(documents).SequenceEqual(new[] { "Parking bay terms" })));
            Assert.Equal("Contoso Consulting", documents.Context.SelectedAccount.Name);
        }

        [Fact]
        public async Task ADocumentOpensFromItsDownloadAddressAndAnEmailShowsItsMessageAndOpensItsAttachment()
        {
            await using var app = await SignedInApp.StartAsync();
            var documents = OpenDocuments(app);
            // The same command opens a document or an e-mail; which one follows from the row
            // passed in.
            app.Host.Invoke(() => documents.DocumentsEmailCommand.Execute(documents.SearchResult.FilteredCollection.Single(d => d.Name == "Welcome letter")));
            var letter = app.WaitFor<DocumentDetailsViewModel>();
            // The details load asynchronously; CategoryName and an executable OpenDocumentCommand
            // show they have arrived.
            Assert.True(app.Until(() => letter.CategoryName != null && ((ICommand)letter.OpenDocumentCommand).CanExecute(null)));
            Assert.Equal(("Welcome letter", "Customer correspondence", false), (letter.Title, letter.CategoryName, letter.IsEmail));
            app.Host.Invoke(() => ((ICommand)letter.OpenDocumentCommand).Execute(null));
            // When the app opens an address it writes "open: <address>" to Host.Lines; an http
            // address means a download address was obtained.
            Assert.True(app.Until(() => app.Host.Lines.Any(line => line.StartsWith("open: http"))));
            // A download token is requested for the document before its address is opened.
            Assert.Contains("GET /efiles/api/v1/documents/501002/download-token 200", app.Requests());
            // Strips the "open: " prefix to leave the address itself.
            var opened = app.Host.Lines.Single(line => line.StartsWith("open: http")).Substring("open: ".Length);
            // The address serves the document's text to a request carrying a token from the
            // backend.
            Assert.Equal("Welcome to Fenmetor London Bridge.", await Download(app, opened));

            // Navigates back to the list before opening the e-mail.
            app.Host.Run(() => app.Host.Resolve<INavigationService>().NavigateBackAsync(null, true));
            app.WaitFor<DocumentsAndEmailsViewModel>();
            app.Host.Invoke(() => documents.DocumentsEmailCommand.Execute(documents.SearchResult.FilteredCollection.Single(d => d.Name == "E-mail: extra desks for Suite 210")));
            var email = app.WaitFor<DocumentDetailsViewModel>();
            // Attachments fill in after the page appears, so the e-mail's fields are read only
            // once one is there.
            Assert.True(app.Until(() => email.Attachments.Any()));
            Assert.True(email.IsEmail);
            // The sender is shown as a quoted display name followed by the address in angle
            // brackets.
            Assert.Equal(("Extra desks for Suite 210", "\"Alice Smith\" <alice.smith@northwind.example>"), (email.Subject, email.From));
            Assert.Contains("we need two extra desks in Suite 210", email.EmailBody.Html);
            var attachment = email.Attachments.Single();
            Assert.Equal(("floor-plan.txt", "text/plain"), (attachment.FileName, attachment.Description));

            // Choosing an attachment writes "open: <local path> (<content type>)" to Host.Lines.
            app.Host.Invoke(() => email.DocumentSelectedCommand.Execute(attachment));
            var shown = app.Host.Lines.Single(line => line.StartsWith("open: ") && line.EndsWith("floor-plan.txt (text/plain)"));
            // Cuts the prefix and the " (text/plain)" suffix: "open: /x/floor-plan.txt
            // (text/plain)" gives "/x/floor-plan.txt".
            var path = shown.Substring("open: ".Length, shown.Length - "open: ".Length - " (text/plain)".Length);
            Assert.StartsWith("Suite 210: desks 1-8 by the window", File.ReadAllText(path));
        }

        [Fact]
        public async Task AnUploadedDocumentIsStoredAgainstTheCompanyAndListed()
        {
            await using var app = await SignedInApp.StartAsync();
            var documents = OpenDocuments(app);
            app.Host.Invoke(() => ((ICommand)documents.AddDocumentCommand).Execute(null));

            var file = app.WaitFor<AddEfileDocumentViewModel>();
            // The file step's Continue is disabled until a file has been attached.
            Assert.False(((ICommand)file.ContinueCommand).CanExecute(null));
            // Attaches a file with this name and text content, as the device's file picker would.
            app.AttachFile("lease-addendum.txt", "Lease addendum for Suite 210");
            Assert.True(((ICommand)file.ContinueCommand).CanExecute(null));
            app.Host.Invoke(() => ((ICommand)file.ContinueCommand).Execute(null));

            var category = app.WaitFor<AddEfileCategoryViewModel>();
            // The document types load asynchronously; DocumentTypes may be null until then, hence
            // `?.` and `== true`.
            Assert.True(app.Until(() => category.DocumentTypes?.Any() == true));
            app.Host.Invoke(() =>
            {
                category.SelectedDocumentType = category.DocumentTypes.Single(type => type.Description == "Agreements and terminations");
                category.Description = "Lease addendum";
                ((ICommand)category.ContinueCommand).Execute(null);
            });

            var confirmation = app.WaitFor<AddEfileConfirmationViewModel>();
            // The confirmation step repeats the file name, the chosen category and the
            // description.
            Assert.Equal(("lease-addendum.txt", "Agreements and terminations", "Lease addendum"), (confirmation.FileName, confirmation.SelectedCategory, confirmation.Description));
            app.Host.Invoke(() => ((ICommand)confirmation.SubmitCommand).Execute(null));
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Success | The document has been added.")));

            // After the success alert the app returns to the same list instance, which reloads.
            Assert.Same(documents, app.WaitFor<DocumentsAndEmailsViewModel>());
            // The uploaded document, listed under its description, comes first.
            Assert.True(app.Until(() => Names(documents).FirstOrDefault() == "Lease addendum"));
            var stored = app.Backend.Store.Set("efiles").Single(e => (string)e["originalFileName"] == "lease-addendum.txt");
            // The record ties the upload to the company's account, category "1" and location
            // "1001".
            Assert.Equal((Northwind, "1", "1001"), ((string)stored["accountId"], (string)stored["categoryId"], (string)stored["locationNumber"]));
            // The uploaded bytes are kept under "efile/" plus the record id, and they decode to
            // the attached text.
            Assert.Equal("Lease addendum for Suite 210", Encoding.UTF8.GetString(app.Backend.Store.Files["efile/" + (string)stored["id"]].Data));
        }

        /// <summary>Customer → DocumentsAndEmails, Northwind chosen in the picker; the page once its list has loaded.</summary>
        private static DocumentsAndEmailsViewModel OpenDocuments(SignedInApp app)
        {
            // With no company chosen the item first shows the picker, and ChooseCompany completes
            // it.
            app.Open<CustomerPickerViewModel>("Customer", "DocumentsAndEmails");
            app.ChooseCompany("Northwind Traders Ltd");
            var documents = app.WaitFor<DocumentsAndEmailsViewModel>();
            // Returns only once at least one document is listed, so callers can read the list
            // straight away.
            Assert.True(app.Until(() => documents.SearchResult.FilteredCollection.Any()));
            return documents;
        }

        /// <summary>
        /// Names of the rows after the page's own filtering, in display order.
        /// </summary>
        private static List<string> Names(DocumentsAndEmailsViewModel documents) =>
            documents.SearchResult.FilteredCollection.Select(document => document.Name).ToList();

        /// <summary>What the address serves to the signed-in user.</summary>
        private static async Task<string> Download(SignedInApp app, string url)
        {
            // A separate HttpClient is created per call and disposed with the request and
            // response.
            using var client = new HttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // The token comes from the backend, as the signed-in user's would.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", app.Backend.IssueToken());
            using var response = await client.SendAsync(request);
            // The body is returned as text whatever the status code; the caller compares it with
            // the expected content.
            return await response.Content.ReadAsStringAsync();
        }
    }
}
