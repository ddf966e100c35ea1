/*
 * Xamarin.Forms page code-behind that keeps its view model in BindingContext and exposes it typed
 * through IView.
 */
using Fenmetor.BribeTec.Client.Core.ViewModels.ItTicketing;
using Fenmetor.BribeTec.Client.Resources;
using Fenmetor.BribeTec.Client.Views.Pages;
using Fenmetor.BribeTec.Common;
using Fenmetor.BribeTec.Common.Services;
using Xamarin.Forms.Xaml;

namespace Fenmetor.BribeTec.Client.Views.ItTicketing
{
    public partial class TicketDescriptionView : BaseContentPage, IView<TicketDescriptionViewModel>
    {
        public TicketDescriptionView(IBaseViewServiceProvider baseViewServiceProvider) : base(baseViewServiceProvider)
        {
            // Loads the page's XAML; named elements exist only after this call.
            InitializeComponent();
        }

        /// <summary>
        /// Returns null when BindingContext is unset or of another type; setting it re-targets the
        /// page's bindings.
        /// </summary>
        public TicketDescriptionViewModel ViewModel { get => BindingContext as TicketDescriptionViewModel; set => BindingContext = value; }
    }
}
