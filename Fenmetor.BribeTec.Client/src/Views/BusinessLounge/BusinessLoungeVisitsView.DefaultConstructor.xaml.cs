/*
 * Gives the visits page a constructor with no arguments, whose only work is building the page's
 * controls from its XAML markup, compiled ahead of time.
 */
using Fenmetor.BribeTec.Client.Core.Models;
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Dagger;
using Fenmetor.BribeTec.Client.Resources.Localization;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessLoungeVisitsView : BaseContentPage, IView<BusinessLoungeVisitsViewModel>, IDisposableExtended
    {
        /// <summary>
        /// Assigns no view model or other state itself.
        /// </summary>
        public BusinessLoungeVisitsView()
        {
            // Named XAML elements stay null until this returns.
            InitializeComponent();
        }
    }
}
