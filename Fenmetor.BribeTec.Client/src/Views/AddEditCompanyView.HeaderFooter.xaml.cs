/*
 * Each time the page appears, it runs the base page's appearing logic and then hides the Next
 * button through SetHeaderAndFooterData.
 */
using Autofac;
using Plugin.LatestVersion;
using Fenmetor.BribeTec.Client.Core.Extensions;
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Core.ViewModels.CompanyDetails;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditCompanyView : Pages.BaseContentPage, IView<AddCompanyViewModel>, IView<EditCompanyViewModel>
    {
        public int ViewWidth { get; private set; }

        public int ViewHeight { get; private set; }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs after the base call, so the base page's appearing work is done before the
            // header and footer are set.
            SetHeaderAndFooterData();
        }

        #region Private functions

        public void SetHeaderAndFooterData()
        {
            // Re-applied on every appearance, so a Next button shown earlier is hidden again when
            // the page returns.
            this.btnNext.IsVisible = false;
        }

        public void ShowFeatureComingSoonPopup()
        {
        }

        #endregion
    }
}
