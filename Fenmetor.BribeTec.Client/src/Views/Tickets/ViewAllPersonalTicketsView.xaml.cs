/*
 * Code-behind for a compiled XAML page that keeps its typed view model in the Xamarin.Forms
 * BindingContext.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.Tickets.ViewAllTickets;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.Tickets
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewAllPersonalTicketsView : IView<ViewAllPersonalTicketsViewModel>
    {
        #region Constructor

        public ViewAllPersonalTicketsView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Loads the compiled XAML markup after the base constructor has received the service
            // provider.
            InitializeComponent();
        }

        #endregion Constructor

        #region Properties

        public ViewAllPersonalTicketsViewModel ViewModel
        {
            // The "as" cast returns null when no context is set or it has another type.
            get => BindingContext as ViewAllPersonalTicketsViewModel;
            set => BindingContext = value;
        }

        #endregion Properties
    }
}
