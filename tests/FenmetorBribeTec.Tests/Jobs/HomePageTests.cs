/*
 * Checks that the home page's "Centre" tile opens the Centre category page: its first six items in
 * order, and the user's home centre as the header title.
 */
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common.Data;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>A home-page tile opens its area.</summary>
    [Collection("Forms")]
    public class HomePageTests
    {
        [Fact]
        public async Task TheCentreTileOpensTheCentreAreaWithTheHomeCentreInItsHeader()
        {
            await using var app = await SignedInApp.StartAsync();
            // The app's first page once signed in is the home page.
            var home = app.WaitFor<HomePageViewModel>();

            app.Host.Invoke(() => home.NavigateCommand.Execute("Centre"));

            var centre = app.WaitFor<CategoryViewModel>();
            // Items and the header context load separately, so the test waits for both.
            Assert.True(app.Until(() => centre.Items.Count > 0 && centre.Context?.Title != null));
            Assert.Equal(CategoryType.Centre, centre.Category);
            Assert.Equal(new[] { "ReceiveAVisitor", "MeetingRoomCalendar", "InventoryCalendar", "Email", "ImportantDocuments", "AccessSystem" },
                centre.Items.Select(item => item.Title).Take(6));
            Assert.Equal("London Bridge", centre.Context.Title);
        }
    }
}
