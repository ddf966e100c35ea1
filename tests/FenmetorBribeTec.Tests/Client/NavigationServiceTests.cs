/*
 * Checks the navigation service: asking for a view model that has no registered view throws, and a
 * dialog goes onto the popup stack bound to its view model and is taken off by PopDialog, running
 * its close callback once. The views are looked up through the static AppContainer.Container,
 * which the test replaces.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Fenmetor.BribeTec.Client.Core.AppStart;
using Fenmetor.BribeTec.Client.Core.ViewModels.Dialog;
using Fenmetor.BribeTec.Client.Services;
using Fenmetor.BribeTec.Client.Services.Navigation;
using Fenmetor.BribeTec.Client.Core.ViewModels.Settings;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services.Configuration;
using FenmetorBribeTec.Tests.Support;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xunit;

namespace FenmetorBribeTec.Tests.Client
{
    [Collection("Forms")]
    public class NavigationServiceTests
    {
        [Fact]
        public async Task AViewModelWithoutAViewCannotBeShownAndADialogGoesOnThePopupStackUntilClosed()
        {
            FormsPlatform.Init();
            var builder = new ContainerBuilder();
            builder.RegisterType<DialogPage>().As<IDialogView<ConfirmationDialogWithDescriptionViewModel>>();
            // Only the dialog view model has a view, so SettingsViewModel has none; the container
            // is static and stays set after the test.
            AppContainer.Container = builder.Build();
            // The nulls are services that the calls in this test are expected not to need.
            var navigation = new NavigationService(null, null, new ViewFactory(), new ConfigurationBuilder().Build(), null, null, new QuietTelemetry());
            var closed = 0;

            Assert.Throws<InvalidPageNavigationException>(() => navigation.CreateAndBindView<SettingsViewModel>());

            var dialog = new ConfirmationDialogWithDescriptionViewModel(navigation) { Description = "Leave the page?" };
            navigation.TryDisplayDialogWithContent("thl-warning", "Please confirm", dialog, () => closed++);
            // Exactly one popup is expected, and it must be the registered dialog page.
            var page = Assert.IsType<DialogPage>(Assert.Single(PopupNavigation.Instance.PopupStack));
            Assert.Same(dialog, page.ViewModel);

            await navigation.PopDialog();
            // The second PopDialog finds the stack empty; it must not throw or call the callback
            // again, so closed stays 1.
            await navigation.PopDialog();

            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Equal(1, closed);
        }

        private class DialogPage : PopupPage, IDialogView<ConfirmationDialogWithDescriptionViewModel>
        {
            public ConfirmationDialogWithDescriptionViewModel ViewModel { get; set; }
        }
    }
}
