/*
 * End-to-end checks that the Centre category's launch items and the ManageInventory page open
 * their links. An opened link shows up as an open: line in the host's output, and the page stays
 * where it is. The first test also checks that the SaltoLock item depends on the centre chosen.
 * The second checks that the page loads its text from the business rules service.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>The centre's launch items and the manage-inventory page open their links.</summary>
    [Collection("Forms")]
    public class CentreLinksTests
    {
        [Fact]
        public async Task TheLaunchItemsOpenTheirLinksAndSaltoLockOnlyForACentreWithASaltoLock()
        {
            await using var app = await SignedInApp.StartAsync();
            app.WaitFor<HomePageViewModel>();
            app.Host.Invoke(() => app.Host.Menu.ChangeCategoryCommand.Execute("Centre"));
            var centre = app.WaitFor<CategoryViewModel>();
            // The default centre is London Bridge, which lists a SaltoLock item.
            Assert.True(app.Until(() => centre.Context?.Title == "London Bridge" && centre.Items.Any(item => item.Title == "SaltoLock")));

            // Pairs each launch item title with the last segment of the link it should open on the
            // stub server.
            foreach (var (title, link) in new[] { ("Email", "centre-email"), ("ImportantDocuments", "important-documents"), ("AccessSystem", "access-system"), ("SaltoLock", "salto-lock") })
            {
                app.Host.Invoke(() => centre.SelectedItem = centre.Items.Single(item => item.Title == title));
                Assert.True(app.Until(() => app.Host.Lines.Contains($"open: http://127.0.0.1:5080/links/{link}")));
                // Opening a link navigates nowhere, so the category page stays on top.
                Assert.Same(centre, app.Host.CurrentViewModel);
            }

            // Canary Wharf has no Salto lock: its list has no such item.
            app.Host.Invoke(() => centre.PickerCommand.Execute(null));
            app.ChooseCentre("Canary Wharf");
            Assert.Same(centre, app.WaitFor<CategoryViewModel>());
            // Waits for the new centre's items, then checks that none of them is SaltoLock.
            Assert.True(app.Until(() => centre.Context?.Title == "Canary Wharf" && centre.Items.Any() && centre.Items.All(item => item.Title != "SaltoLock")));
            Assert.Contains("Email", centre.Items.Select(item => item.Title));
        }

        [Fact]
        public async Task ManageInventoryShowsTheServersStepsAndItsThreeButtonsOpenTheirLinks()
        {
            await using var app = await SignedInApp.StartAsync();
            var page = app.Open<ManageInventoryViewModel>("Centre", "ManageInventory");
            // Polls until the form title has loaded and the page is no longer busy.
            Assert.True(app.Until(() => page.FormTitle != null && !page.IsBusy));
            // No alert means the load did not fail.
            Assert.DoesNotContain(app.Host.Lines, line => line.StartsWith("alert:"));
            Assert.Equal("London Bridge", page.Context?.Title);
            Assert.Equal("Fill in the inventory change request form.", page.Step1.CurrentValue);
            // The step texts come from the rule templates requested with
            // Submission=CenterManageInventory.
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/businessrules/api/v1/ruletemplates" && entry.Query.Contains("query.Submission=CenterManageInventory"));

            app.Host.Invoke(() => ((ICommand)page.OpenELinkCommand).Execute(null));
            app.Host.Invoke(() => ((ICommand)page.OpenMailCommand).Execute(null));
            app.Host.Invoke(() => ((ICommand)page.OpenICRFormCommand).Execute(null));
            // The three commands open their links asynchronously, so this waits until three opens
            // have been logged.
            Assert.True(app.Until(() => app.Host.Lines.Count(line => line.StartsWith("open:")) == 3));
            // The links appear in the order the commands ran: elock, mail, then the change request
            // form.
            Assert.Equal(new[] { "open: http://127.0.0.1:5080/links/elock-id", "open: mailto:inventory@fenmetor.example", "open: http://127.0.0.1:5080/links/inventory-change-request" },
                app.Host.Lines.Where(line => line.StartsWith("open:")));
        }
    }
}
