/*
 * Sends app links through the Forms application on the UI thread and checks where navigation
 * lands: an unknown title leaves the home page in place, and a known one opens its category page.
 */
using System;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Common.Data;
using FenmetorBribeTec.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>An app link whose host is an item's category and whose last segment its title opens that item's page.</summary>
    [Collection("Forms")]
    public class AppLinkTests
    {
        [Fact]
        public async Task AnUnknownLinkChangesNothingAndTheContactsLinkOpensTheCompanyPage()
        {
            await using var app = await SignedInApp.StartAsync();
            var home = app.WaitFor<HomePageViewModel>();

            app.Host.Invoke(() => Application.Current.SendOnAppLinkRequestReceived(new Uri("teamhub://Company/Nowhere")));
            // Uses a fixed pump because nothing is expected to happen, so there is no condition to
            // wait for.
            app.Host.Pump(TimeSpan.FromMilliseconds(500));
            Assert.Same(home, app.Host.CurrentViewModel);

            app.Host.Invoke(() => Application.Current.SendOnAppLinkRequestReceived(new Uri("teamhub://Company/Contacts")));
            var page = app.WaitFor<CategoryViewModel>();
            Assert.Equal(CategoryType.Company, page.Category);
            // Items load after the page appears, so this pumps for up to ten seconds until they
            // arrive.
            app.Host.Pump(() => page.Items.Count > 0, TimeSpan.FromSeconds(10));
            Assert.Contains(page.Items, item => item.Title == "Contacts");
        }
    }
}
