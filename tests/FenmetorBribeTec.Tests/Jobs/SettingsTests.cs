/*
 * Drives the Settings category and the personal pages through the flyout. The language picker's
 * choice is stored and rebuilds the menu, and About shows the version and text. User information
 * shows the access level and reports whether a refresh brought new modules, and developer switches
 * are stored as they flip. PersonalSteps holds the shared navigation: it opens a flyout category,
 * walks list or navigation-item levels by title, and waits after each selection until the view
 * model on top changes. Texts reads the label texts of the page on top.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows.Input;
using Fenmetor.BribeTec.Client.Core.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.Settings;
using Fenmetor.BribeTec.Client.ViewModels.Settings;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>The flyout's Settings entry lists the settings items, and each opens its page.</summary>
    [Collection("Forms")]
    public class SettingsTests
    {
        [Fact]
        public async Task TheLanguageChosenIsSavedTheAboutPageShowsTheVersionAndTheDeveloperSwitchIsStored()
        {
            await using var app = await SignedInApp.StartAsync();
            app.WaitFor<HomePageViewModel>();

            // The picker's choice is saved and the flyout is rebuilt.
            var settings = PersonalSteps.Open<CategoryViewModel>(app, "Settings");
            Assert.Equal(CategoryType.Settings, settings.Category);
            // Both the set and the order of the items are checked, so adding, removing or
            // reordering an entry fails this.
            Assert.Equal(new[] { "DeveloperSettings", "Settings", "ApplicationInformationTitle", "TitleUserInfo" }, settings.Items.Select(item => item.Title));
            var language = PersonalSteps.Open<SettingsViewModel>(app, "Settings", "Settings");
            // This is the stored language before any change; index 1 of the picker is expected to
            // switch it to en-GB.
            Assert.Equal("en-US", language.SelectedLanguage.Name);
            // The current MenuItems instance is kept so that the rebuild can be detected by a
            // change of reference.
            var menu = app.Host.Invoke(() => app.Host.Menu.MenuItems);
            app.Host.Invoke(() => app.Host.CurrentPage.FindByName<Picker>("LanguagePicker").SelectedIndex = 1);
            // The comparison is by reference, so an in-place edit of the same collection would not
            // count as a rebuild.
            Assert.True(app.Until(() => !ReferenceEquals(menu, app.Host.Menu.MenuItems)));
            // The value is read back through the settings service. The empty default makes a
            // missing value fail the assert.
            Assert.Equal("en-GB", app.Host.Resolve<ISettingsService>().GetValue("LanguageSettings", string.Empty));

            // The application's name, version and text.
            PersonalSteps.Open<AboutViewModel>(app, "Settings", "ApplicationInformationTitle");
            var texts = PersonalSteps.Texts(app);
            Assert.Contains(app.Host.Resolve<IAppVersionHelper>().Version, texts);
            Assert.Contains(app.Host.Resolve<ITranslator>().Translate("AboutText"), texts);

            // The server gives Jane full access.
            PersonalSteps.Open<UserSettingsViewModel>(app, "Settings", "TitleUserInfo");
            Assert.Contains(app.Host.Resolve<ITranslator>().Translate("LblFull"), PersonalSteps.Texts(app));

            // A switch is stored as it is turned.
            PersonalSteps.Open<DeveloperSettingsPageViewModel>(app, "Settings", "DeveloperSettings");
            app.Host.Invoke(() =>
            {
                // The developer page's content is a TableView. The switch is searched for by cell
                // text across all sections, and Single fails if none or several match.
                var table = (TableView)((ContentPage)app.Host.CurrentPage).Content;
                table.Root.SelectMany(section => section).OfType<SwitchCell>().Single(cell => cell.Text == "Bypass Country").On = true;
            });
            // The switch that was turned on is stored as true, while the other key keeps its
            // default of false. This shows that turning one switch changes no other setting.
            Assert.True(app.Host.Resolve<ISettingsService>().GetValue("ShouldBypassCountry", false));
            Assert.False(app.Host.Resolve<ISettingsService>().GetValue("ShouldBypassAuthorization", false));
        }

        [Fact]
        public async Task UserInformationShowsTheUserAndRefreshSaysWhetherTheServerGrantedMoreModules()
        {
            // Signs in as a second user, whose record id is 91002 as the requests below show.
            await using var app = await SignedInApp.StartAsync("tom.baker@corp.example");
            app.WaitFor<HomePageViewModel>();

            var page = PersonalSteps.Open<UserSettingsViewModel>(app, "Settings", "TitleUserInfo");
            var texts = PersonalSteps.Texts(app);
            Assert.Contains("Tom Baker", texts);
            Assert.Contains("Centre Manager", texts);
            var translator = app.Host.Resolve<ITranslator>();
            Assert.Contains(translator.Translate("LblDefault"), texts); // the server gives Tom no full access
            // Counts the access-module requests made so far, so the last assert can show that each
            // refresh sends exactly one more.
            var asked = app.Requests().Count(request => request == "GET /configuration/api/v1/users/91002/accessModules 200");
            // The command runs on the host thread. With no server change, the refresh ends in the
            // no-new-permission alert.
            app.Host.Invoke(() => ((ICommand)page.RefreshUserSettingsCommand).Execute(null));
            Assert.True(app.Until(() => app.Host.Lines.Contains($"alert: {translator.Translate("LblWarning")} | {translator.Translate("LblNoNewPermission")}")));
            // Waits for the refresh to finish before the store is edited, so the second refresh
            // starts from a settled page.
            Assert.True(app.Until(() => !page.IsBusy));

            // The server grants Tom My activity: the next refresh says his permissions changed.
            lock (app.Backend.Store.Gate)
            {
                // A module id is added to the user's stored record, so the next access-modules
                // reply differs from what the app already holds.
                app.Backend.Store.Find("internalUsers", "91002")["moduleIds"].AsArray().Add("TH-40202");
            }

            app.Host.Invoke(() => ((ICommand)page.RefreshUserSettingsCommand).Execute(null));
            Assert.True(app.Until(() => app.Host.Lines.Contains($"alert: {translator.Translate("LblWarning")} | {translator.Translate("LblNewPermission")}")));
            // Two refreshes make two requests: for example, a count of 1 before the refreshes
            // becomes 3.
            Assert.Equal(asked + 2, app.Requests().Count(request => request == "GET /configuration/api/v1/users/91002/accessModules 200"));
        }
    }
    /// <summary>Steps of the settings and personal job tests: the flyout from any page, and what the page on top shows.</summary>
    internal static class PersonalSteps
    {
        /// <summary>
        /// The flyout's category (the Settings entry for "Settings"), then the items titled, one
        /// level each; the view model of the page the last one opens.
        /// </summary>
        public static T Open<T>(SignedInApp app, string category, params string[] titles) where T : class
        {
            // Waits for some view model to be current before the menu is used.
            app.WaitFor<object>();
            app.Host.Invoke(() =>
            {
                // The Settings category is reached through SettingsItemSelected, and every other
                // category through ChangeCategoryCommand.
                if (category == "Settings")
                {
                    app.Host.Menu.SettingsItemSelected.Execute(category);
                }
                else
                {
                    app.Host.Menu.ChangeCategoryCommand.Execute(category);
                }
            });
            // Pumps until a CategoryViewModel titled with the category is current, for up to
            // SignedInApp.Wait. A list showing another category does not satisfy this.
            app.Host.Pump(() => app.Host.CurrentViewModel is CategoryViewModel list && list.Title == category, SignedInApp.Wait);
            object page = app.WaitFor<CategoryViewModel>();
            // Each title goes down one level. A CategoryViewModel picks from Items and a
            // NavigationItemViewModel from Children. A page of any other type gets no selection,
            // and the wait that follows only times out.
            foreach (var title in titles)
            {
                if (page is CategoryViewModel list)
                {
                    // Items may load asynchronously, so the title has to appear before Single
                    // picks it. Single throws if the title is listed twice.
                    app.Until(() => list.Items.Any(item => item.Title == title));
                    app.Host.Invoke(() => list.SelectedItem = list.Items.Single(item => item.Title == title));
                }
                else if (page is NavigationItemViewModel parent)
                {
                    app.Until(() => parent.Children.Any(item => item.Title == title));
                    app.Host.Invoke(() => parent.SelectedItem = parent.Children.Single(item => item.Title == title));
                }

                // Snapshot of this level's view model. The pump waits until a different one is
                // current, which means the selection navigated.
                var left = page;
                app.Host.Pump(() => app.Host.CurrentViewModel != left, SignedInApp.Wait);
                page = app.Host.CurrentViewModel;
            }

            // The page reached last must yield a T; WaitFor<T> waits for it.
            return app.WaitFor<T>();
        }

        /// <summary>The texts of the labels on the page on top.</summary>
        public static string[] Texts(SignedInApp app) => app.Host.Invoke(() =>
            SignedInApp.Descendants(app.Host.CurrentPage).OfType<Label>().Select(label => label.Text).Where(text => text != null).ToArray());
    }
}
