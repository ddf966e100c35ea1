/*
 * Xamarin.Forms page for calendar booking details, keeping its view model in BindingContext.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalendarBookingDetailsView : BaseContentPage, IView<CalendarBookingDetailsViewModel>
    {
        public CalendarBookingDetailsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            InitializeComponent();

        }
        /// <summary>
        /// The getter uses "as", so it yields null when BindingContext is unset or holds another
        /// type; setting it rebinds the whole page.
        /// </summary>
        public CalendarBookingDetailsViewModel ViewModel { get => BindingContext as CalendarBookingDetailsViewModel; set => BindingContext = value; }

    }
}
