/*
 * End-to-end test of the centre picker, reached from the Centre category. A search with no match
 * leaves the list empty, and choosing a centre that was found returns to the same category page
 * with that centre as its context. The test also checks the choice where it is saved, in the
 * navigation service's centre context, and in the search request sent to the stub server.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.CentrePicker;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>The centre header opens the centre picker; the centre chosen becomes the centre context.</summary>
    [Collection("Forms")]
    public class CentrePickerTests
    {
        [Fact]
        public async Task ASearchWithNoResultShowsNoneAndTheCentreChosenBecomesTheContext()
        {
            await using var app = await SignedInApp.StartAsync();
            app.WaitFor<HomePageViewModel>();
            app.Host.Invoke(() => app.Host.Menu.ChangeCategoryCommand.Execute("Centre"));
            var centre = app.WaitFor<CategoryViewModel>();
            // London Bridge is the context before any choice is made.
            Assert.True(app.Until(() => centre.Context?.Title == "London Bridge"));

            app.Host.Invoke(() => centre.PickerCommand.Execute(null));
            var picker = app.WaitFor<CentrePickerViewModel>();
            Search(app, picker, "Atlantis");
            // No centre matches Atlantis, so the empty-collection flag is set once the search
            // ends.
            Assert.True(app.Until(() => !picker.IsBusy && picker.IsCollectionEmpty));

            Search(app, picker, "Canary");
            Assert.True(app.Until(() => picker.GroupedAndFilteredCentres.Any()));
            Assert.Equal(new[] { "Canary Wharf" }, picker.GroupedAndFilteredCentres.Select(location => location.Name));
            app.Host.Invoke(() => picker.ItemSelectedCommand.Execute(picker.GroupedAndFilteredCentres.Single()));
            // Continue becomes enabled only after a centre is selected.
            Assert.True(app.Until(() => ((ICommand)picker.ContinueCommand).CanExecute(null)));
            app.Host.Invoke(() => ((ICommand)picker.ContinueCommand).Execute(null));

            Assert.Same(centre, app.WaitFor<CategoryViewModel>());
            Assert.True(app.Until(() => centre.Context?.Title == "Canary Wharf"));
            // The navigation service keeps the chosen Location as the centre context, so it can be
            // read back here.
            var saved = await app.Host.Resolve<INavigationService>().GetViewContext<Location>(ContextType.Centre);
            Assert.Equal("1002", saved.LocationNumber);
            // The search text is sent for full-text search with an asterisk appended, so Canary is
            // sent as Canary*.
            Assert.Contains(app.Backend.Journal(), entry => entry.Path == "/sites/api/v1/locations/search" && entry.Body.Contains("\"fullTextSearch\":\"Canary*\""));
        }

        /// <summary>What the search box does: the text goes to Filter, and the search runs with it.</summary>
        private static void Search(SignedInApp app, CentrePickerViewModel picker, string text) => app.Host.Invoke(() =>
        {
            // Filter is set before the command runs, and both happen on the UI thread, as they
            // would from the search box.
            picker.Filter = text;
            ((ICommand)picker.SearchCommand).Execute(text);
        });
    }
}
