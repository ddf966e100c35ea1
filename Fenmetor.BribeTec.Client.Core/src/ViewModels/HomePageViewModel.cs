/*
 * Drives the home page: each time the page appears it resets the category selection and publishes
 * Home as the selected category over MessagingCenter. The first navigation request after that
 * publishes the requested title as the new category. Later requests are ignored until the page
 * appears again.
 */
using Fenmetor.BribeTec.Client.Core.Common;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Data;
using Fenmetor.BribeTec.Common.Services;
using Fenmetor.BribeTec.Common.TelemetryEvents;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Fenmetor.BribeTec.Client.Core.ViewModels
{
    public class HomePageViewModel : SubBaseViewModel, IPageLifeCycleEvents
    {
        private string _centreTitle;
        private bool _isSelectedCategory = false;

        public HomePageViewModel(IBaseServiceProvider baseServiceProvider)
            : base(baseServiceProvider)
        {
            Title = Translator.Translate("HomePageTitle");

            NavigateCommand = new Command<string>(async (string title) => await NavigateToPage(title).ConfigureAwait(false));
        }

        public override TelemetryEventId TelemetryEventId => TelemetryEventId.ScreenSelectAction;

        public override TelemetryRootEventId TelemetryRootEventId => TelemetryRootEventId.ScreenSelectAction;

        public string CentreTitle
        {
            get => _centreTitle;
            set => SetProperty(ref _centreTitle, value);
        }

        public ICommand NavigateCommand { get; }

        void IPageLifeCycleEvents.OnAppearing()
        {
            TelemetryService.TrackDebugInfo(new Dictionary<string, string> { { "Message", "STARTUP: HomePageViewModel OnAppearing - view appeared" } });
            MessagingCenter.Send(this, "SetSelectedCategory", CategoryType.Home.ToString());
            // Clearing the flag lets the next NavigateToPage call publish a category.
            _isSelectedCategory = false;
            // The centre heading is the translated "Centre" text in upper case.
            CentreTitle = Translator.Translate("Centre").ToUpper();
        }

        private async Task NavigateToPage(string title)
        {
            // Only the first tap after appearing is sent; for example, a double tap sends its
            // title once.
            if (!_isSelectedCategory)
            {
                _isSelectedCategory = true;
                MessagingCenter.Send(this, "SetSelectedCategory", title);
            }
        }
    }
}
