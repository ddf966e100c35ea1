/*
 * Compiled Xamarin.Forms page whose typed ViewModel property is stored in and read from
 * BindingContext, so XAML bindings follow it.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Tickets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewAllCompanyTicketsView : BaseContentPage, IView<ViewAllCompanyTicketsViewModel>
    {
        public ViewAllCompanyTicketsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Builds the controls declared in the paired XAML, which must happen before any named
            // element is used.
            InitializeComponent();
        }

        public ViewAllCompanyTicketsViewModel ViewModel
        {
            // The as cast yields null when the binding context is unset or holds another type.
            get => BindingContext as ViewAllCompanyTicketsViewModel;

            set
            {
                BindingContext = value;
            }
        }
    }
}
