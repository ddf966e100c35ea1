/*
 * Sends IT tickets through the workflow pages and checks them in the server's store and in the
 * ticket lists. Start selects a workflow by tapping its row in the visual tree and passes the
 * description page. Fill sets each form page's controls from values keyed by field description,
 * attaches a file on a file page, and continues until the pages end; it returns the confirmation,
 * or null when another page comes instead. Submit posts the ticket and returns its number, and
 * BackToTheCategory leaves through the message page. AddClosedTickets seeds the store under its
 * lock, Listed merges the open, resolved and closed lists, and SetDates drives the date dialog's
 * two pickers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog.Date;
using Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing;
using Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Client.Views.CustomControls;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>
    /// An IT request or issue through the workflow, its form pages and the
    /// confirmation, stored by the server; the personal, company and centre ticket
    /// lists the server answers.
    /// </summary>
    [Collection("Forms")]
    public class ItTicketTests
    {
        /// <summary>
        /// A personal request: the form is checked, filled with a file and submitted, then found in
        /// the personal tickets list.
        /// </summary>
        [Fact]
        public async Task APersonalRequestIsCreatedWithItsFileAndListedInMyTickets()
        {
            await using var app = await SignedInApp.StartAsync();
            // Personal category, then the IT help-desk item, then its submit-request entry, which
            // opens the workflow selection.
            var selection = app.Open<WorkflowSelectionViewModel>("Personal", "ITHelpdesk", "SubmitRequestTitle");
            // Workflows may be null while loading; the personal area offers exactly one workflow.
            Assert.True(app.Until(() => selection.Workflows?.Select(w => w.ServiceRequestTypeName).SequenceEqual(new[] { "My service request" }) == true));

            var form = Start(app, selection, "My service request");
            // The first form page's fields, in order.
            Assert.Equal(new[] { "On behalf of/from", "CC", "Request", "Needed by" }, form.ScreenFields.Select(field => field.Description));

            // The required request left empty: Continue stays on the page and the field says why.
            app.Host.Invoke(() => ((ICommand)form.ContinueCommand).Execute(null));
            // Waits 500 ms so that a navigation, if one happened, would have completed before the
            // page is compared.
            app.Host.Pump(TimeSpan.FromMilliseconds(500));
            Assert.Same(form, app.Host.CurrentViewModel);
            // A required empty field keeps the form on its page and carries "This field is
            // required.".
            Assert.Contains("This field is required.", form.ScreenFields.Single(field => field.Description == "Request").Value.Errors);

            // "Details" belongs to a later form page; Fill fills every page it passes through.
            var confirmation = Fill(app, form, new Dictionary<string, object> { ["Request"] = "New laptop", ["Details"] = "For the new starter" }, "spec.txt");
            // The confirmation names the user's home centre as the ticket's location.
            Assert.Equal("London Bridge", confirmation.ItTicketLocation);
            var number = Submit(app, confirmation);

            var ticket = app.Backend.Store.Find("serviceRequests", number);
            // The requester is the signed-in user.
            Assert.Equal("jane.doe@corp.example", ticket.Str("requesterEmail"));
            Assert.Equal("474058", ticket.Str("categoryId"));
            // The description holds one "<b>field</b>: value" part for each field that was filled.
            Assert.Contains("<b>Request</b>: New laptop", ticket.Str("description"));
            Assert.Contains("<b>Details</b>: For the new starter", ticket.Str("description"));
            Assert.Equal("laptop spec", Encoding.UTF8.GetString(app.Backend.Store.Files[$"attachments/{number}/spec.txt"].Data));

            var list = BackToTheCategory<ViewAllPersonalTicketsViewModel>(app, "ViewPersonalTickets");
            // The new ticket is open, and SR-3001, already on the server, is listed too.
            Assert.True(app.Until(() => list.OpenTickets?.Any(t => t.ReferenceId == number) == true));
            Assert.Contains(list.OpenTickets, t => t.ReferenceId == "SR-3001");
        }

        [Fact]
        public async Task MyTicketsAreSearchedFilteredByDatePagedAndOpened()
        {
            await using var app = await SignedInApp.StartAsync();
            // Adds 21 closed tickets, more than the first load brings in.
            AddClosedTickets(app, 21);
            var list = app.Open<ViewAllPersonalTicketsViewModel>("Personal", "ViewPersonalTickets");
            // Waits for the first load, which covers both the request (SR-) and the case (CAS-)
            // tickets.
            Assert.True(app.Until(() => !list.IsBusy && Listed(list).Contains("SR-3001") && Listed(list).Contains("CAS-01002")));
            // Only 20 of the 21 added closed tickets arrive with the first load.
            Assert.Equal(20, list.ClosedTickets.Count(t => t.ReferenceId.StartsWith("SR-9")));

            // Load more: the closed tickets' second page.
            Assert.True(app.Until(() => list.CanLoadMore));
            app.Host.Invoke(() => ((ICommand)list.LoadMoreCommand).Execute(null));
            // After loading more, all 21 are there.
            Assert.True(app.Until(() => list.ClosedTickets.Count(t => t.ReferenceId.StartsWith("SR-9")) == 21));

            // Search: the server's full-text match.
            app.Host.Invoke(() =>
            {
                list.Filter = "flickers";
                list.SearchTicketsCommand.Execute(null);
            });
            Assert.True(app.Until(() => !list.IsBusy && Listed(list).SequenceEqual(new[] { "SR-3001" })));
            // The typed text is sent with "*" appended, which the query shows URL-encoded as
            // "%2A".
            Assert.Contains(app.Backend.Journal(), e => e.Path.EndsWith("servicerequests/advancedsearch") && e.Query == "?searchtext=flickers%2A");

            // A date range the wrong way round cannot be applied.
            app.Host.Invoke(() =>
            {
                // Clears the search text so the date filter applies to the whole list.
                list.Filter = "";
                list.OpenFilterDialogCommand.Execute(null);
            });
            // The date dialog that has just opened as a popup.
            var dialog = app.Dialog<DateFilterViewModel>();
            // An end date three days before the start.
            app.Host.Invoke(() => SetDates(app, DateTime.Today, DateTime.Today.AddDays(-3)));
            // ApplyCommand stays disabled while the end date is before the start.
            Assert.False(dialog.ApplyCommand.CanExecute());
            Assert.Contains("The end date must be after the start date.", dialog.ToDateValidatable.Errors);

            // From ten days ago: the ticket created 40 days ago goes, its chip shows; removing the chip brings it back.
            app.Host.Invoke(() => SetDates(app, DateTime.Today.AddDays(-10), null));
            // A start date with no end date passes validation.
            Assert.True(app.Until(() => dialog.ApplyCommand.CanExecute()));
            app.Host.Invoke(() => ((ICommand)dialog.ApplyCommand).Execute(null));
            // Applying closes the popup and reloads the list with one chip; the CAS-01002 ticket,
            // created before the start date, drops out.
            Assert.True(app.Until(() => !app.Host.Popups.Any() && !list.IsBusy && list.AppliedFilters.Count == 1 && Listed(list).Contains("SR-3001") && !Listed(list).Contains("CAS-01002")));
            Assert.StartsWith("From: ", list.AppliedFilters.Single().Value);
            // The start date is sent in the request body in UTC to the hour: local midnight ten
            // days ago becomes "CreateDate ge " plus that instant formatted as "yyyy-MM-ddTHH".
            Assert.Contains(app.Backend.Journal(), e => e.Body?.Contains("CreateDate ge " + DateTime.Today.AddDays(-10).ToUniversalTime().ToString("yyyy-MM-ddTHH")) == true);
            // Removing the chip clears the filter and reloads the full list.
            app.Host.Invoke(() => list.RemoveFilterCommand.Execute(list.AppliedFilters.Single()));
            Assert.True(app.Until(() => !list.IsBusy && list.AppliedFilters.Count == 0 && Listed(list).Contains("CAS-01002")));

            // A ticket, then its details: the Samanage incident page opens.
            app.Host.Invoke(() => list.SelectTicketCommand.Execute(list.OpenTickets.Single(t => t.ReferenceId == "SR-3001")));
            app.Host.Invoke(() => ((ICommand)list.ShowDetailsCommand).Execute(null));
            // The details open as an external address ending with the ticket's incident path.
            Assert.True(app.Until(() => app.Host.Lines.Any(line => line.StartsWith("open: ") && line.EndsWith("/samanage/incidents/SR-3001"))));

            // "+": the IT help-desk menu, where a ticket is raised.
            app.Host.Invoke(() => list.AddTicketCommand.Execute(null));
            // "+" leads to the IT help-desk menu, whose two children are the request and issue
            // entries.
            var menu = app.WaitFor<NavigationItemViewModel>();
            Assert.Equal(new[] { "SubmitRequestTitle", "ITHelp" }, menu.Children.Select(item => item.Title));
        }

        [Fact]
        public async Task ACompanyIssueCarriesTheChosenCompanyAndIsListedInItsTickets()
        {
            await using var app = await SignedInApp.StartAsync();
            // The customer IT help-desk item asks for a company first, then shows the IT menu.
            app.Open<CustomerPickerViewModel>("Customer", "ITHelpdesk");
            app.ChooseCompany("Northwind Traders Ltd");
            var menu = app.WaitFor<NavigationItemViewModel>();
            // ITHelp is the issue entry, as opposed to SubmitRequestTitle.
            app.Host.Invoke(() => menu.SelectedItem = menu.Children.Single(item => item.Title == "ITHelp"));
            var selection = app.WaitFor<WorkflowSelectionViewModel>();
            Assert.True(app.Until(() => selection.Workflows?.Select(w => w.ServiceRequestTypeName).SequenceEqual(new[] { "Problem affecting a customer" }) == true));

            var form = Start(app, selection, "Problem affecting a customer");
            // The company field is prefilled from the chosen company and cannot be edited.
            var company = form.ScreenFields.Single(field => field.Description == "Company Affected");
            Assert.Equal("Northwind Traders Ltd", company.Value.Value);
            Assert.False(company.IsEditable);
            // The company's Titan id is prefilled as well.
            Assert.Equal("5001", form.ScreenFields.Single(field => field.Description == "Titan Company ID").Value.Value);
            // Fill attaches badge.png with the same fixed text it gives every attached file.
            var confirmation = Fill(app, form, new Dictionary<string, object> { ["Summary"] = "Door badge reader broken" }, "badge.png");
            var number = Submit(app, confirmation);

            var ticket = app.Backend.Store.Find("serviceRequests", number);
            // The stored ticket carries the chosen company's account id.
            Assert.Equal("3f2a9c1e-7b4d-4e8a-9c2f-1a5b6d7e8f90", ticket.Str("accountId"));
            Assert.Contains("<b>Summary</b>: Door badge reader broken", ticket.Str("description"));
            // An image attachment is also embedded in the description as a preview pointing at its
            // stored path.
            Assert.Contains($"<img class=\"preview-image\" src=\"/attachments/{number}/badge.png\">", ticket.Str("description"));

            var list = BackToTheCategory<ViewAllCompanyTicketsViewModel>(app, "ViewCompanyTickets");
            // The company list holds the new ticket and the company's existing case.
            Assert.True(app.Until(() => !list.IsBusy && Listed(list).Contains(number) && Listed(list).Contains("CAS-01001")));
            Assert.DoesNotContain("CAS-01002", Listed(list)); // Contoso's
        }

        [Fact]
        public async Task ACentreRequestAsksForACompanyOnceAndIsListedInTheCentreTickets()
        {
            await using var app = await SignedInApp.StartAsync();
            // Centre category, then IT help desk, then submit request.
            var selection = app.Open<WorkflowSelectionViewModel>("Centre", "ITHelpdesk", "SubmitRequestTitle");
            Assert.True(app.Until(() => selection.Workflows?.Select(w => w.ServiceRequestTypeName).SequenceEqual(new[] { "Request for the entire centre" }) == true));
            // The same values are used for both fills, including a required date two weeks ahead.
            var values = new Dictionary<string, object> { ["Summary"] = "More chairs for the lounge", ["Needed by"] = DateTime.Today.AddDays(14) };
            // With no company chosen, the form ends at the customer picker, not at a confirmation;
            // Fill's null result is ignored.
            Fill(app, Start(app, selection, "Request for the entire centre"), values, null);

            // No company chosen yet: the customer picker, then back to the centre's IT menu.
            app.ChooseCompany("Northwind Traders Ltd");
            // Choosing the company returns to the centre's IT menu, not to the form, so the
            // workflow has to be started again.
            var menu = app.WaitFor<NavigationItemViewModel>();
            Assert.Equal("ITHelpdesk", menu.Title);
            app.Host.Invoke(() => menu.SelectedItem = menu.Children.Single(item => item.Title == "SubmitRequestTitle"));
            selection = app.WaitFor<WorkflowSelectionViewModel>();
            // Waits for the workflow list to reload before Start picks from it.
            Assert.True(app.Until(() => selection.Workflows?.Count == 1));
            var confirmation = Fill(app, Start(app, selection, "Request for the entire centre"), values, null);
            // Waits 500 ms to show that the second pass stays on the confirmation and does not ask
            // for a company again.
            app.Host.Pump(TimeSpan.FromMilliseconds(500));
            Assert.Same(confirmation, app.Host.CurrentViewModel);
            var number = Submit(app, confirmation);

            var ticket = app.Backend.Store.Find("serviceRequests", number);
            // Stored against the centre's location number.
            Assert.Equal("1001", ticket.Str("locationNumber"));
            Assert.Contains("<b>Needed by</b>: ", ticket.Str("description"));
            // Centre requests are tagged "centre"; each tag is a JSON object with a name.
            Assert.Contains("centre", ticket.Arr("tagsList").Select(tag => ((System.Text.Json.Nodes.JsonObject)tag).Str("name")));

            var list = BackToTheCategory<ViewAllCenterTicketsViewModel>(app, "ViewCenterTickets");
            // The centre list includes the new ticket and the centre's other tickets, whether
            // requests or cases.
            Assert.True(app.Until(() => !list.IsBusy && Listed(list).Contains(number) && Listed(list).Contains("SR-3002") && Listed(list).Contains("CAS-01001")));
            Assert.DoesNotContain("CAS-01002", Listed(list)); // Canary Wharf's
        }

        /// <summary>Chooses the workflow, continues, reads the description and continues: the first form page.</summary>
        private static WorkflowViewModel Start(SignedInApp app, WorkflowSelectionViewModel selection, string workflow)
        {
            // The user taps the row: the list's selection goes to the view model.
            app.Host.Invoke(() => SignedInApp.Descendants(app.Host.CurrentPage).OfType<SelectableItemsView>().First().SelectedItem =
                selection.Workflows.Single(w => w.ServiceRequestTypeName == workflow));
            // Continue is enabled only once the tapped selection has reached the view model.
            Assert.True(app.Until(() => selection.ContinueCommand.CanExecute()));
            app.Host.Invoke(() => ((ICommand)selection.ContinueCommand).Execute(null));
            var description = app.WaitFor<TicketDescriptionViewModel>();
            // The description page titles the chosen workflow.
            Assert.Equal(workflow, description.SelectedIssueTitle);
            app.Host.Invoke(() => description.ContinueCommand.Execute(null));
            // Continuing past the description opens the first form page.
            return app.WaitFor<WorkflowViewModel>();
        }

        /// <summary>Fills each form page (the values by field name, the file on a file page) and continues: the page after the form.</summary>
        private static ConfirmationViewModel Fill(SignedInApp app, WorkflowViewModel form, Dictionary<string, object> values, string fileName)
        {
            // One pass per form page; the loop ends when continuing leads to something other than
            // a form page.
            while (true)
            {
                foreach (var field in form.ScreenFields)
                {
                    // A file field with a file name gets the file attached; with no file name it
                    // falls through to the values lookup like any other field.
                    if (field is FileFieldMetaData && fileName != null)
                    {
                        app.AttachFile(fileName, "laptop spec");
                    }
                    else if (values.TryGetValue(field.Description, out var value))
                    {
                        app.Host.Invoke(() =>
                        {
                            // The first view bound to the field whose parent is bound to something
                            // else is the field's outermost control.
                            switch (SignedInApp.Descendants(app.Host.CurrentPage).OfType<View>().First(view => view.BindingContext == field && view.Parent?.BindingContext != field))
                            {
                                // The value must match the control: a string for an entry, a
                                // DateTime for a date picker; other controls are skipped.
                                case ValidatableEntry entry: entry.Text = (string)value; break;
                                case ValidatableFloatingPickerTemplate picker: picker.SelectedItem = value; break;
                                case ValidatableDatePicker date: date.NullableDate = (DateTime)value; break;
                            }
                        });
                    }
                }

                // Continue has to be enabled before it is run; this fails if a required field was
                // left empty.
                Assert.True(app.Until(() => form.ContinueCommand.CanExecute()));
                app.Host.Invoke(() => ((ICommand)form.ContinueCommand).Execute(null));
                // Pumps until the current view model is no longer this page, up to
                // SignedInApp.Wait.
                app.Host.Pump(() => app.Host.CurrentViewModel != form, SignedInApp.Wait);
                // A further WorkflowViewModel means another form page to fill.
                if (app.WaitFor<BaseViewModel>() is WorkflowViewModel next)
                {
                    form = next;
                    continue;
                }

                // Otherwise the page reached is returned if it is a confirmation; any other page
                // gives null.
                return app.Host.CurrentViewModel as ConfirmationViewModel;
            }
        }

        /// <summary>Submits the ticket: the confirmation message's ticket number, which the server holds.</summary>
        private static string Submit(SignedInApp app, ConfirmationViewModel confirmation)
        {
            // Waits until the ticket can be submitted.
            Assert.True(app.Until(() => confirmation.SubmitTicketCommand.CanExecute(null)));
            app.Host.Invoke(() => confirmation.SubmitTicketCommand.Execute(null));
            // The message page carries the number the server assigned.
            var message = app.WaitFor<ConfirmationMessageViewModel>();
            Assert.Contains(app.Requests(), request => request == "POST /operations/api/v1/servicerequests 200");
            // The number is checked against the store before being handed back.
            Assert.NotNull(app.Backend.Store.Find("serviceRequests", message.TicketNumber));
            return message.TicketNumber;
        }

        /// <summary>"Back to home" on the confirmation message: the category's items; then the one titled.</summary>
        private static T BackToTheCategory<T>(SignedInApp app, string title) where T : class
        {
            // "Back to home" leads to the category page the ticket was raised from.
            app.Host.Invoke(() => app.WaitFor<ConfirmationMessageViewModel>().BackToHomeCommand.Execute(null));
            var category = app.WaitFor<CategoryViewModel>();
            // Selecting the titled item opens that list; T is its view model.
            app.Host.Invoke(() => category.SelectedItem = category.Items.Single(item => item.Title == title));
            return app.WaitFor<T>();
        }

        /// <summary>Closed personal tickets of Jane's, closed in the last fortnight (a server holding more than a page of them).</summary>
        private static void AddClosedTickets(SignedInApp app, int count)
        {
            // The seeded tickets are added while the store's Gate lock is held.
            lock (app.Backend.Store.Gate)
            {
                // Ids run from SR-9000 to SR-9020 for 21 tickets, using D3 padding.
                for (var i = 0; i < count; i++)
                {
                    // UTC midnight eight days ago, less i hours: i = 0 gives day -8 00:00, and i =
                    // 20 gives day -9 04:00.
                    var date = DateTime.UtcNow.Date.AddDays(-8).AddHours(-i).ToString("yyyy-MM-ddTHH:mm:ss");
                    // Doubled braces in the interpolated string come out as the JSON's literal
                    // braces.
                    app.Backend.Store.Set("serviceRequests").Add((System.Text.Json.Nodes.JsonObject)System.Text.Json.Nodes.JsonNode.Parse(
                        $"{{\"id\":\"SR-9{i:D3}\",\"statusReasonId\":\"Closed\",\"categoryId\":\"474058\",\"hiddenFromLocation\":false,\"requesterEmail\":\"jane.doe@corp.example\",\"description\":\"<p>Old request {i}</p>\",\"serviceRequestSource\":\"Samanage\",\"state\":\"Closed\",\"createDate\":\"{date}\",\"editDate\":\"{date}\",\"closedDate\":\"{date}\",\"locationNumber\":\"1001\",\"externalReferenceIds\":[],\"tagsList\":[{{\"name\":\"dallas\",\"isDefault\":true}}]}}"));
                }
            }
        }

        /// <summary>
        /// Open, resolved and closed tickets, in that order, with a null list treated as empty.
        /// </summary>
        private static string[] Listed(ViewAllTicketsBaseViewModel list) =>
            (list.OpenTickets ?? new List<Fenmetor.BribeTec.Common.Data.Tickets.Ticket>()).Concat(list.ResolvedTickets ?? new List<Fenmetor.BribeTec.Common.Data.Tickets.Ticket>())
                .Concat(list.ClosedTickets ?? new List<Fenmetor.BribeTec.Common.Data.Tickets.Ticket>()).Select(t => t.ReferenceId).ToArray();

        /// <summary>The dialog's date pickers, from and to.</summary>
        private static void SetDates(SignedInApp app, DateTime? from, DateTime? to)
        {
            // The last popup's date pickers in visual order: the first is the start date, the
            // second the end date; null clears a picker.
            var pickers = SignedInApp.Descendants(app.Host.Popups.Last()).OfType<ValidatableDatePicker>().ToList();
            pickers[0].NullableDate = from;
            pickers[1].NullableDate = to;
        }
    }
}
