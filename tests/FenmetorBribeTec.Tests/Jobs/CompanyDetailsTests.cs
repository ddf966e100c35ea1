/*
 * Drives the signed-in app through one company's customer pages: a test opens a Customer menu
 * item, chooses the company by name in the customer picker, waits for the view model of the page
 * that results, polls until its asynchronous data has loaded, and then checks view-model state,
 * the request lines the app recorded and the records in the backend store. Commands and property
 * sets go through app.Host.Invoke, and values are read only after app.Until has seen them arrive.
 * OpenContacts reaches the page through the picker. OpenFromMenu reaches it again through the menu
 * while the company stays chosen. Each test builds and disposes its own app, so the only thing the
 * tests share is the account id constant.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.AddOrEditContact;
using Fenmetor.BribeTec.Client.ViewModels;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>
    /// A company's details and contacts, a contact's details, adding and editing a
    /// contact, for the company chosen in the customer picker.
    /// </summary>
    [Collection("Forms")]
    public class CompanyDetailsTests
    {
        /// <summary>
        /// Account id of the company the tests choose by name; request paths and store lookups are
        /// compared against it.
        /// </summary>
        private const string Northwind = "3f2a9c1e-7b4d-4e8a-9c2f-1a5b6d7e8f90";

        [Fact]
        public async Task CompanyDetailsShowTheAccountItsHomeCentreAndItsActiveContactsPrimaryFirst()
        {
            // A fresh signed-in app for this test; `await using` disposes it when the method
            // returns, even after a failed assertion.
            await using var app = await SignedInApp.StartAsync();
            // With no company chosen yet, the CompanyDetails item lands on the customer picker,
            // and ChooseCompany finishes the choice.
            app.Open<CustomerPickerViewModel>("Customer", "CompanyDetails");
            app.ChooseCompany("Northwind Traders Ltd");

            var details = app.WaitFor<CustomerDetailsViewModel>();
            // Account and Contacts fill in after the page appears, so both must be non-null before
            // any of them is read.
            Assert.True(app.Until(() => details.Account != null && details.Contacts != null));
            // Opened from CompanyDetails the page starts on section 0; opened from Contacts
            // (OpenContacts) it starts on section 1.
            Assert.Equal(0, details.SelectedSection);
            Assert.Equal("Northwind Traders Ltd", details.Account.Name);
            Assert.Equal("5001", details.Account.TitanCompanyId);
            // Three lines joined with "\n": the street, the city, then the postcode with the
            // country code.
            Assert.Equal("1 London Bridge Street, Suite 210\nLondon\nSE1 9GF, GB", details.FullAddress);
            Assert.Equal("Countries/GB.png", details.Country.ImageName);
            // Single also asserts that exactly one location comes back, the company's home centre.
            var home = details.Locations.Single();
            Assert.Equal(("London Bridge", "Corporate"), (home.Name, home.ProductTypeName));
            // Grace Hall is linked to Northwind too, but inactive.
            Assert.Equal(new[] { "Smith, Alice", "Jones, Bob", "Brown, Dan" }, details.Contacts.Select(c => c.ContactDisplayName));
            // The ordering puts the primary contact at the head of the list.
            Assert.True(details.Contacts.First().IsPrimaryContact);
            // The account is fetched by its id, and the response is recorded with status 200.
            Assert.Contains($"GET /companies/api/v1/accounts/{Northwind} 200", app.Requests());
        }

        [Fact]
        public async Task TheContactsTabOpensAContactsDetails()
        {
            await using var app = await SignedInApp.StartAsync();
            var details = OpenContacts(app);
            // Reached through the Contacts item, so the contacts tab (index 1) is selected.
            Assert.Equal(1, details.SelectedSection);

            // The list row itself is the command parameter; the row is picked by its "Last, First"
            // display name.
            app.Host.Invoke(() => details.SelectContactCommand.Execute(details.Contacts.First(c => c.ContactDisplayName == "Jones, Bob")));
            var contact = app.WaitFor<ContactDetailsViewModel>();
            // Only PreferredLanguage is waited on; Contact and Company are read right after it,
            // with no wait of their own.
            Assert.True(app.Until(() => contact.PreferredLanguage != null));
            Assert.Equal(("Bob", "Jones", "Sales Director"), (contact.Contact.FirstName, contact.Contact.LastName, contact.Contact.JobTitle));
            Assert.Equal(("bob.jones@northwind.example", "+44 20 7946 0102"), (contact.Contact.Email, contact.Contact.Phone));
            Assert.Equal("English (United Kingdom)", contact.PreferredLanguage.Name);
            Assert.Equal("Northwind Traders Ltd", contact.Company.AccountName);
            Assert.Contains("GET /companies/api/v1/contacts/a1b2c3d4-0002-4a5b-9c8d-222222222222 200", app.Requests());
        }

        [Fact]
        public async Task AContactAddedToTheCompanyIsStoredAndListedAndAnEmptyRequiredFieldSendsNothing()
        {
            await using var app = await SignedInApp.StartAsync();
            var details = OpenContacts(app);
            // The command is cast to ICommand so that the parameterless-by-null Execute of the
            // interface is called.
            app.Host.Invoke(() => ((ICommand)details.AddContactCommand).Execute(null));
            var add = app.WaitFor<AddContactViewModel>();
            // The form's fields are created asynchronously; FirstName must exist and IsBusy be
            // false before anything is typed.
            Assert.True(app.Until(() => add.FirstName != null && !add.IsBusy));

            app.Host.Invoke(() =>
            {
                // Typing then clearing the first name leaves a touched, empty required field,
                // which is the state the error and CanExecute checks below rely on.
                add.FirstName.Value = "Erin";
                add.FirstName.Value = "";
                add.LastName.Value = "Green";
                add.Email.Value = "erin.green@northwind.example";
            });
            Assert.Equal(new[] { "First name is required" }, add.FirstName.Errors);
            Assert.False(((ICommand)add.SubmitCommand).CanExecute(null));
            // Journal length before the blocked submit; an equal length afterwards shows that no
            // request went out.
            var sent = app.Backend.Journal().Count;
            app.Host.Invoke(() => ((ICommand)add.SubmitCommand).Execute(null));
            // Gives any asynchronous submit 300 ms to run, so the checks that no popup appeared
            // and no request was sent mean something.
            app.Host.Pump(System.TimeSpan.FromMilliseconds(300));
            Assert.Empty(app.Host.Popups);
            Assert.Equal(sent, app.Backend.Journal().Count);

            app.Host.Invoke(() => add.FirstName.Value = "Erin");
            Assert.True(((ICommand)add.SubmitCommand).CanExecute(null));
            app.Host.Invoke(() => ((ICommand)add.SubmitCommand).Execute(null));
            // A valid submit first shows a confirmation popup, and its own SubmitCommand has to
            // become executable before it can be run.
            Assert.True(app.Until(() => app.Host.Popups.Any() && ((ICommand)add.ConfirmationDialog.SubmitCommand).CanExecute(null)));
            app.Host.Invoke(() => ((ICommand)add.ConfirmationDialog.SubmitCommand).Execute(null));
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Success | The contact has been created.")));

            // Store records are JSON objects; the new contact is found by its last name because
            // its id is assigned on the server.
            var stored = app.Backend.Store.Set("contacts").Single(c => (string)c["lastName"] == "Green");
            Assert.Equal("erin.green@northwind.example", (string)stored["email"]["email"]);
            var account = app.Backend.Store.Find("accounts", Northwind);
            // Creation also links the contact to the account: the account's contacts array must
            // hold an entry whose contactId is the new id.
            Assert.Contains(account["contacts"].AsArray(), link => (string)link["contactId"] == (string)stored["id"]);

            // Back on the company's page, the new contact is listed.
            Assert.Same(details, app.WaitFor<CustomerDetailsViewModel>());
            // Contacts may be null while the list reloads, so `?.` is used and `== true` turns
            // that null into false.
            Assert.True(app.Until(() => details.Contacts?.Any(c => c.ContactDisplayName == "Green, Erin") == true));
        }

        [Fact]
        public async Task AnEditedContactIsStoredAndShown()
        {
            await using var app = await SignedInApp.StartAsync();
            var details = OpenContacts(app);
            app.Host.Invoke(() => details.SelectContactCommand.Execute(details.Contacts.First(c => c.ContactDisplayName == "Jones, Bob")));
            var contact = app.WaitFor<ContactDetailsViewModel>();
            // Wait for Contact and for IsBusy to clear before the edit command is run.
            Assert.True(app.Until(() => contact.Contact != null && !contact.IsBusy));

            app.Host.Invoke(() => ((ICommand)contact.EditContactCommand).Execute(null));
            var edit = app.WaitFor<EditContactViewModel>();
            // Waiting on LastName and IsBusy lets the form's prefilled values load before they are
            // checked.
            Assert.True(app.Until(() => edit.LastName != null && !edit.IsBusy));
            Assert.Equal(("Bob", "Jones", "+44 20 7946 0102"), (edit.FirstName.Value, edit.LastName.Value, edit.PrimaryPhoneNumber.Value));
            app.Host.Invoke(() => edit.LastName.Value = "Jones-Hart");
            app.Host.Invoke(() => ((ICommand)edit.SubmitCommand).Execute(null));
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Success | The contact has been updated.")));

            var stored = app.Backend.Store.Find("contacts", "a1b2c3d4-0002-4a5b-9c8d-222222222222");
            // Only the last name changed; the phone number round-trips unchanged through the edit.
            Assert.Equal(("Jones-Hart", "+44 20 7946 0102"), ((string)stored["lastName"], (string)stored["phone"]["number"]));
            // Back to the company page through the menu; the company stays chosen, so no picker
            // appears.
            var again = OpenFromMenu<CustomerDetailsViewModel>(app, "Contacts");
            Assert.True(app.Until(() => again.Contacts?.Any(c => c.ContactDisplayName == "Jones-Hart, Bob") == true));
        }

        /// <summary>Customer → Contacts, the company chosen in the picker; its details on the contacts tab, loaded.</summary>
        private static CustomerDetailsViewModel OpenContacts(SignedInApp app)
        {
            // Same path as the CompanyDetails test, but through the Contacts item, which opens the
            // details on the contacts tab.
            app.Open<CustomerPickerViewModel>("Customer", "Contacts");
            app.ChooseCompany("Northwind Traders Ltd");
            var details = app.WaitFor<CustomerDetailsViewModel>();
            // Only Contacts is awaited; callers that need Account must wait for it themselves.
            Assert.True(app.Until(() => details.Contacts != null));
            return details;
        }

        /// <summary>The Customer menu's item from whatever page is on top (the company stays chosen).</summary>
        internal static T OpenFromMenu<T>(SignedInApp app, string title) where T : class
        {
            // Switching the menu to the Customer category shows that category's page whatever page
            // is on top.
            app.Host.Invoke(() => app.Host.Menu.ChangeCategoryCommand.Execute("Customer"));
            var customer = app.WaitFor<CategoryViewModel>();
            // Items fill in asynchronously; the titled item must be present before Single can pick
            // it.
            Assert.True(app.Until(() => customer.Items.Any(item => item.Title == title)));
            // Setting SelectedItem is what navigates; if no company were chosen this would go to
            // the picker instead of T.
            app.Host.Invoke(() => customer.SelectedItem = customer.Items.Single(item => item.Title == title));
            return app.WaitFor<T>();
        }
    }
}
