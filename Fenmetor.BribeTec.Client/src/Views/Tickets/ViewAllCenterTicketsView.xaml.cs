/*
 * Compiled XAML page whose binding context is exposed as a strongly typed
 * ViewAllCenterTicketsViewModel.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Tickets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewAllCenterTicketsView : BaseContentPage, IView<ViewAllCenterTicketsViewModel>
    {
        public ViewAllCenterTicketsView(IBaseViewServiceProvider baseViewServiceProvider): base(baseViewServiceProvider)
        {
            // Builds the page's controls from its XAML.
            InitializeComponent();
        }
        /// <summary>
        /// Hides the inherited ViewModel member. The getter yields null when BindingContext holds
        /// any other type, and setting it replaces BindingContext, which the page's bindings read.
        /// </summary>
        public new ViewAllCenterTicketsViewModel ViewModel { get => BindingContext as ViewAllCenterTicketsViewModel; set => BindingContext = value; }
    }
}
