/*
 * Checks that resuming after a long sleep re-runs the session checks against the stub backend.
 * Each test first records how long the request journal is, so that only requests made after the
 * resume are inspected. SleepAndResume backdates the last employee check and then raises sleep and
 * resume. A still-active employee keeps the same home page and token. An employee whose stored
 * record was switched inactive is signed out and sent back to the device picker.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.ViewModels;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.StubServer;
using FenmetorBribeTec.Tests.Support;
using Xamarin.Forms;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>Resuming re-checks the token and (once a day) the employee.</summary>
    [Collection("Forms")]
    public class ResumeTests
    {
        [Fact]
        public async Task ResumingADayLaterRechecksTokenAndEmployeeAndKeepsTheUserSignedIn()
        {
            await using var app = await SignedInApp.StartAsync();
            // Kept so the test can show later that this same home view model is still on top after
            // the resume.
            var home = app.WaitFor<HomePageViewModel>();
            // Requests(mark) then lists only what came after this point, so the identical calls
            // made during start-up sign-in cannot satisfy the asserts below.
            var mark = app.Backend.Journal().Count;

            // Going back 25 hours puts the last employee check more than a day in the past, which
            // makes the resume fetch the employee again.
            SleepAndResume(app, lastEmployeeCheck: DateTime.UtcNow.AddHours(-25));

            // Until polls because the employee fetch happens some time after the resume returns.
            Assert.True(app.Until(() => app.Requests(mark).Contains("GET /users/api/v1/internalUsers/91001 200")));
            Assert.Contains("GET /userinfo 200", app.Requests(mark));
            // Gives any navigation that the resume might start time to happen before the top view
            // model is compared.
            app.Host.Pump(TimeSpan.FromMilliseconds(500));
            Assert.Same(home, app.Host.CurrentViewModel);
            Assert.Equal("jane.doe@corp.example", app.Backend.UpnOf(app.Manager.AuthToken));
        }

        [Fact]
        public async Task AnEmployeeMadeInactiveWhileTheAppSleptIsSignedOutOnResume()
        {
            await using var app = await SignedInApp.StartAsync();
            app.WaitFor<HomePageViewModel>();
            var mark = app.Backend.Journal().Count;
            app.Host.Options.DeviceChoice = null; // the user leaves the device picker open
            lock (app.Backend.Store.Gate)
            {
                // The edit is made under the store's Gate lock, which every store access in these
                // tests also takes. Single fails if the user id is missing or appears twice.
                app.Backend.Store.Set("internalUsers").Single(user => user.Str("id") == "91001")["isActive"] = false;
            }

            SleepAndResume(app, lastEmployeeCheck: DateTime.UtcNow.AddHours(-25));

            app.WaitFor<DeviceTypePickerViewModel>();
            Assert.Null(app.Manager.AuthToken);
            // After the deactivation the token check is refused with 401, and the logout call that
            // follows may come later, hence the Until.
            Assert.Contains("GET /userinfo 401", app.Requests(mark));
            Assert.True(app.Until(() => app.Requests(mark).Contains("GET /logout 200")));
        }

        /// <summary>The head sends sleep, then resume; the last employee check is set as if that long ago.</summary>
        private static void SleepAndResume(SignedInApp app, DateTime lastEmployeeCheck)
        {
            ((IAuthorizationService)app.Manager).IsUserValidCheckDate = lastEmployeeCheck;
            // Sleep and resume run on the host's UI thread, one after the other. The check date
            // set just before this is what makes the employee check due.
            app.Host.Invoke(() =>
            {
                Application.Current.SendSleep();
                Application.Current.SendResume();
            });
        }
    }
}
