/*
 * Two tests drive the signed-in app through its view models against the stub backend, then check
 * the rows that backend stored. The first starts a company from the customer picker, adds its
 * primary contact through the segmented control, confirms both dialogs, reads the stored account
 * and contact, and finds the company again by global search. The second edits Northwind's email:
 * an effective date four months back is refused with no PUT sent, then yesterday afternoon is
 * accepted, answered with a reissue, and stored. Each step runs on the host's main thread through
 * Invoke, and Until polls for the state the next step needs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>A new company with its primary contact; a company's details edited with an effective date.</summary>
    [Collection("Forms")]
    public class CompanyEditTests
    {
        /// <summary>
        /// Id of the stored Northwind account, used at the end to read its row straight from the
        /// store; it matches BillingSteps.Northwind.
        /// </summary>
        private const string Northwind = "3f2a9c1e-7b4d-4e8a-9c2f-1a5b6d7e8f90";

        [Fact]
        public async Task ANewCompanyWithItsPrimaryContactIsStoredAndFoundInThePicker()
        {
            await using var app = await SignedInApp.StartAsync();
            var picker = app.Open<CustomerPickerViewModel>("Customer", "CompanyDetails");
            // The filter text is what the assertion below expects as the new company's prefilled
            // name.
            app.Host.Invoke(() => picker.Filter = "Tailspin Toys");
            app.Host.Invoke(() => ((ICommand)picker.AddCompanyCommand).Execute(null));

            var company = app.WaitFor<AddCompanyViewModel>();
            // The form's fields and lookups arrive asynchronously, so reading or writing them
            // before this wait could hit null.
            Assert.True(app.Until(() => company.CompanyName != null && company.CorporateVenture?.Value != null && !company.IsBusy));
            Assert.Equal(("Tailspin Toys", "London Operations Centre", "United Kingdom", "Fenmetor UK"),
                (company.CompanyName.Value, company.SelectedHomeCenter.Name, company.Country.Name, company.CorporateVenture.Value));
            app.Host.Invoke(() =>
            {
                company.Email.Value = "hello@tailspin.example";
                // Single throws if the country list has no "GB" entry or has more than one.
                company.DialCodeCountry = company.Countries.Single(c => c.Id == "GB");
                company.PhoneNumber.Value = "20 7946 0500";
                company.City.Value = "London";
                company.ZipCode.Value = "EC1A 1BB";
            });
            Assert.False(((ICommand)company.SubmitCommand).CanExecute(null)); // no primary contact yet

            // The third segment is tapped: the control's index goes to the view model through its binding.
            app.Host.Invoke(() => SignedInApp.Descendants(app.Host.CurrentPage).OfType<SegmentedButtonGroup>().Single().SelectedIndex = 2);
            // Tapping that segment leads to the contact form, which is awaited here.
            var contact = app.WaitFor<AddContactViewModel>();
            Assert.True(app.Until(() => contact.FirstName != null && !contact.IsBusy));
            app.Host.Invoke(() =>
            {
                contact.FirstName.Value = "Tom";
                contact.LastName.Value = "Wing";
                contact.Email.Value = "tom.wing@tailspin.example";
            });
            // Submit stays disabled until the three typed fields pass validation, so the test
            // polls rather than executing at once.
            Assert.True(app.Until(() => ((ICommand)contact.SubmitCommand).CanExecute(null)));
            app.Host.Invoke(() => ((ICommand)contact.SubmitCommand).Execute(null));
            // Submit only opens a confirmation popup; executing that popup's SubmitCommand is what
            // saves the contact.
            Assert.True(app.Until(() => app.Host.Popups.Any() && ((ICommand)contact.ConfirmationDialog.SubmitCommand).CanExecute(null)));
            app.Host.Invoke(() => ((ICommand)contact.ConfirmationDialog.SubmitCommand).Execute(null));

            // Back on the same company form instance, which should now list the saved contact and
            // allow submitting.
            app.WaitFor<AddCompanyViewModel>();
            Assert.True(app.Until(() => company.Contacts?.SingleOrDefault()?.FullName == "Tom Wing" && ((ICommand)company.SubmitCommand).CanExecute(null)));
            app.Host.Invoke(() => ((ICommand)company.SubmitCommand).Execute(null));
            Assert.True(app.Until(() => app.Host.Popups.Any() && ((ICommand)company.ConfirmationDialog.SubmitCommand).CanExecute(null)));
            app.Host.Invoke(() => ((ICommand)company.ConfirmationDialog.SubmitCommand).Execute(null));
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Success | The company has been created.")));
            // After the success alert, the app returns to a category list.
            app.WaitFor<CategoryViewModel>();

            // Single also fails if the submit stored the company twice.
            var stored = app.Backend.Store.Set("accounts").Single(a => (string)a["name"] == "Tailspin Toys");
            Assert.Equal(("9001", "hello@tailspin.example", "EC1A 1BB"), ((string)stored["homeLocationNumber"], (string)stored["email"]["email"], (string)stored["address"]["zipCode"]));
            // The first entry in the account's contacts holds the primary contact's id, resolved
            // in the contacts set.
            var primary = app.Backend.Store.Find("contacts", (string)stored["contacts"][0]["contactId"]);
            Assert.Equal("Wing", (string)primary["lastName"]);

            var again = CompanyDetailsTests.OpenFromMenu<CustomerPickerViewModel>(app, "CompanyDetails");
            app.Host.Invoke(() => again.SelectedSearchMethod = 1); // global search: its home is the operations centre
            app.ChooseCompany("Tailspin Toys");
            var details = app.WaitFor<CustomerDetailsViewModel>();
            // The details page shows contacts as "Last, First", so Tom Wing appears as "Wing,
            // Tom".
            Assert.True(app.Until(() => details.Contacts?.SingleOrDefault()?.ContactDisplayName == "Wing, Tom"));
        }

        [Fact]
        public async Task EditedCompanyDetailsAreStoredWithTheirEffectiveDateAndADateOutOfRangeIsRefused()
        {
            await using var app = await SignedInApp.StartAsync();
            app.Open<CustomerPickerViewModel>("Customer", "CompanyDetails");
            app.ChooseCompany("Northwind Traders Ltd");
            var details = app.WaitFor<CustomerDetailsViewModel>();
            // The account loads asynchronously; the edit command needs it in place.
            Assert.True(app.Until(() => details.Account != null));

            app.Host.Invoke(() => ((ICommand)details.EditCompanyCommand).Execute(null));
            var edit = app.WaitFor<EditCompanyViewModel>();
            Assert.True(app.Until(() => edit.CompanyName != null && !edit.IsBusy));
            Assert.Equal(("Northwind Traders Ltd", "5001", "accounts@northwind.example"), (edit.CompanyName.Value, edit.AccountNumber, edit.Email.Value));
            app.Host.Invoke(() => edit.Email.Value = "finance@northwind.example");
            app.Host.Invoke(() => ((ICommand)edit.SubmitCommand).Execute(null));
            // Submitting the edit does not save; it opens the effective-date picker popup.
            Assert.True(app.Until(() => app.Host.Popups.Any()));

            // Four months back lies outside the allowed window of three months past to six months
            // ahead, so Continue must be refused.
            app.Host.Invoke(() => edit.EditDatePickerDialog.SelectedDate = DateTime.Now.AddMonths(-4));
            app.Host.Invoke(() => ((ICommand)edit.EditDatePickerDialog.ContinueCommand).Execute(null));
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Warning | The effective date must be no more than 3 months in the past and no more than 6 months in the future.")));
            // The refusal happens in the client: no PUT request reaches the backend.
            Assert.DoesNotContain(app.Requests(), request => request.StartsWith("PUT "));
            // The picker becomes usable again so a valid date can be chosen.
            Assert.True(app.Until(() => ((ICommand)edit.EditDatePickerDialog.ContinueCommand).CanExecute(null)));

            // Yesterday at 15:00 is inside the window; if today is the 10th, this is the 9th at
            // 15:00:00, and the stored value keeps that time.
            var effective = DateTime.Today.AddDays(-1).AddHours(15);
            app.Host.Invoke(() => edit.EditDatePickerDialog.SelectedDate = effective);
            app.Host.Invoke(() => ((ICommand)edit.EditDatePickerDialog.ContinueCommand).Execute(null));
            // Northwind has invoices, so a back-dated change asks whether to reissue them (the host answers yes).
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Please confirm | The change is backdated and invoices have already been issued. Do you want to reissue the invoices?")));
            // Exactly one popup is left, and it is the reissue confirmation, so the date picker
            // has closed.
            Assert.True(app.Until(() => app.Host.Popups.Count == 1 && app.Host.Popups[0].BindingContext == edit.ConfirmationDialog));
            app.Host.Invoke(() => ((ICommand)edit.ConfirmationDialog.SubmitCommand).Execute(null));

            // StartsWith is used because the alert's text may continue after these two sentences.
            Assert.True(app.Until(() => app.Host.Lines.Any(line => line.StartsWith("alert: Success | The invoices will be reissued.\n\nThe company details have been changed."))));
            app.WaitFor<CategoryViewModel>();
            Assert.Empty(app.Host.Popups);
            var stored = app.Backend.Store.Find("accounts", Northwind);
            // The unchanged description shows the update kept the fields that were not edited.
            Assert.Equal(("finance@northwind.example", "Import and export of speciality foods"), ((string)stored["email"]["email"], (string)stored["description"]));
            // The invariant culture keeps the expected text independent of the test machine's date
            // format.
            Assert.Contains(stored["extendedData"].AsArray(), entry => (string)entry["Key"] == "EffectiveDate" && (string)entry["Value"] == effective.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
            // Answering yes to the reissue prompt is stored as reissueInvoices set to true.
            Assert.True((bool)stored["options"]["reissueInvoices"]);
        }
    }
}
