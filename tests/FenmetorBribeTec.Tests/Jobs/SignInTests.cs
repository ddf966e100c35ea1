using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using FenmetorBribeTec.Tests.Support;
using Xunit;

namespace FenmetorBribeTec.Tests.Jobs
{
    /// <summary>Start-up, device type, version check, sign-in, data load, main menu.</summary>
    [Collection("Forms")]
    public class SignInTests
    {
        [Fact]
        public async Task ChoosingADeviceTypeSignsInAndOpensTheMainMenu()
        {
            await using var app = await SignedInApp.StartAsync();
            app.WaitFor<HomePageViewModel>();

            Assert.Equal(new[] { "page: StartupView", "page: DeviceTypePickerView", "choose: Computer" }, app.Host.Lines.Take(3));
            Assert.Equal("Home | Customer, Centre, Personal | Settings, Log out", app.Host.DescribeMenu());

            // In order: the version check, the sign-in (code for token), then the user and employee
            // loads. Those routes answer 401 to any token the server did not issue to a live session.
            var requests = app.Requests();
            var steps = new[]
            {
                "GET /configuration/api/v1/version/ 200",
                "GET /oauth2/authorize 302",
                "POST /oauth2/token 200",
                "GET /users/api/v1/internalUsers 200",
                "GET /users/api/v1/internalUsers/91001 200",
                "GET /configuration/api/v1/users/91001/accessModules 200",
            }.Select(step => requests.IndexOf(step)).ToList();
            Assert.DoesNotContain(-1, steps);
            Assert.Equal(steps.OrderBy(index => index), steps);
            Assert.Equal("jane.doe@corp.example", app.Backend.UpnOf(app.Manager.AuthToken));
        }
    }
}
