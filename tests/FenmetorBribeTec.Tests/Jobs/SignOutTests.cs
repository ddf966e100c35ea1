/*
 * Checks the Log Out menu action with both answers to its confirmation. AlertAnswer sets the
 * host's reply before the action is sent. A no leaves the home view model and the server session
 * untouched. A yes clears the token and the locally stored user, calls the server's logout so the
 * old token no longer maps to a user, and runs start-up again up to the device picker.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common.Services;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>Log Out asks first; yes ends the session here and at the server and starts over.</summary>
    [Collection("Forms")]
    public class SignOutTests
    {
        [Fact]
        public async Task LogOutAnsweredNoKeepsTheSessionAndAnsweredYesEndsItAndShowsTheStartAgain()
        {
            await using var app = await SignedInApp.StartAsync();
            var home = app.WaitFor<HomePageViewModel>();
            // Kept so that the server's session for this token can still be checked after
            // sign-out.
            var token = app.Manager.AuthToken;
            app.Host.Options.DeviceChoice = null; // the user leaves the device picker open

            app.Host.AlertAnswer = alert => false;
            app.Host.Invoke(() => app.Host.Menu.SettingsItemSelected.Execute("Log Out"));
            Assert.True(app.Until(() => app.Host.Lines.Contains("alert: Log out | Are you sure you want to log out?")));
            // Gives a refused confirmation time to cause any navigation; none should happen.
            app.Host.Pump(TimeSpan.FromMilliseconds(500));
            Assert.Same(home, app.Host.CurrentViewModel);
            Assert.Equal("jane.doe@corp.example", app.Backend.UpnOf(token));

            app.Host.AlertAnswer = alert => true;
            app.Host.Invoke(() => app.Host.Menu.SettingsItemSelected.Execute("Log Out"));

            app.WaitFor<DeviceTypePickerViewModel>();
            var lines = app.Host.Lines.ToList();
            // The lines after the last confirmation alert must be exactly the start-up page and
            // the picker page, so nothing else was shown after the yes.
            Assert.Equal(new[] { "page: StartupView", "page: DeviceTypePickerView" }, lines.Skip(lines.LastIndexOf("alert: Log out | Are you sure you want to log out?") + 1));
            Assert.Null(app.Manager.AuthToken);
            // The keyed LocalStore service, read as an IAuthorizationService, must hold no
            // signed-in user once the session ends.
            var local = AppContainer.Container.ResolveKeyed<IApiService>("LocalStore") as IAuthorizationService;
            Assert.Null(await local.GetCurrentlySignedInUserDetailsAsync());
            Assert.Contains("GET /logout 200", app.Requests());
            // The backend no longer maps the old token to any user.
            Assert.Null(app.Backend.UpnOf(token));
        }
    }
}
