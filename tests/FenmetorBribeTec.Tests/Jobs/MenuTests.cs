/*
 * Checks the navigation menu the server's grants produce: the items the Personal category lists in
 * order, and a parent item opening a page with its children. A second user with fewer granted
 * modules must see fewer categories and fewer items, and the access-module request that decides
 * this is asserted to have been made. OpenPersonal switches category through the host menu's
 * command, then waits until the category's items have loaded.
 */
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>A menu category lists the items the user may reach; a parent item opens its children.</summary>
    [Collection("Forms")]
    public class MenuTests
    {
        [Fact]
        public async Task PersonalListsItsItemsAndAParentItemOpensItsChildren()
        {
            await using var app = await SignedInApp.StartAsync();
            // The home page must be reached before the menu is used.
            app.WaitFor<HomePageViewModel>();

            var personal = OpenPersonal(app);
            Assert.Equal(new[] { "TimeAttendance", "Training", "ITHelpdesk", "WorldKeyPin", "ViewPersonalTickets", "ExpenseInquiry", "Information" },
                personal.Items.Select(item => item.Title));

            // Selecting a parent item opens a NavigationItemViewModel titled after it, rather than
            // leaving the category.
            app.Host.Invoke(() => personal.SelectedItem = personal.Items.Single(item => item.Title == "WorldKeyPin"));
            var pins = app.WaitFor<NavigationItemViewModel>();
            Assert.Equal("WorldKeyPin", pins.Title);
            Assert.Equal(new[] { "ViewMyWorldKeyPin", "RequestNewWorldKeyPIN" }, pins.Children.Select(item => item.Title));
        }

        [Fact]
        public async Task AUserSeesOnlyTheItemsOfTheModulesTheServerGrantsHim()
        {
            // tom.baker: time and attendance (without My activity), information and settings only.
            await using var app = await SignedInApp.StartAsync("tom.baker@corp.example");
            app.WaitFor<HomePageViewModel>();
            // The grants come from this user's access-module request, which must have succeeded.
            Assert.Contains("GET /configuration/api/v1/users/91002/accessModules 200", app.Requests());
            // The Customer category is absent from the menu this user sees.
            Assert.Equal("Home | Personal | Settings, Log out", app.Host.DescribeMenu());

            var personal = OpenPersonal(app);
            Assert.Equal(new[] { "TimeAttendance", "Information" }, personal.Items.Select(item => item.Title));

            app.Host.Invoke(() => personal.SelectedItem = personal.Items.Single(item => item.Title == "TimeAttendance"));
            var timeAttendance = app.WaitFor<NavigationItemViewModel>();
            Assert.Equal(new[] { "MyStatus", "MyTeamStatus", "ViewTimeOff", "BookTimeOff" }, timeAttendance.Children.Select(item => item.Title));
        }

        private static CategoryViewModel OpenPersonal(SignedInApp app)
        {
            app.Host.Invoke(() => app.Host.Menu.ChangeCategoryCommand.Execute("Personal"));
            var personal = app.WaitFor<CategoryViewModel>();
            // The items arrive after the page opens, so the test waits until there is at least
            // one.
            Assert.True(app.Until(() => personal.Items.Count > 0));
            return personal;
        }
    }
}
