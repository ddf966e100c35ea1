/*
 * Page for business lounge booking details whose typed view model is just its binding context, so
 * reading or assigning ViewModel and BindingContext stay in step.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.BusinessLounge;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.BusinessLounge
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessLoungeBookingDetailsView : BaseContentPage, IView<BusinessLoungeBookingDetailsViewModel>
    {
        public BusinessLoungeBookingDetailsView(IBaseViewServiceProvider baseViewServiceProvider)
            : base(baseViewServiceProvider)
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }

        /// <summary>
        /// Because of the as cast, the getter returns null when BindingContext is unset or holds
        /// another type.
        /// </summary>
        public BusinessLoungeBookingDetailsViewModel ViewModel { get => BindingContext as BusinessLoungeBookingDetailsViewModel; set => BindingContext = value; }
    }
}
